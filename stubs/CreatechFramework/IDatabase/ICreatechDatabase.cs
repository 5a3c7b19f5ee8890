// Stand-in for CreatechFramework.IDatabase (the maker's framework, which can't be had): the members that the BL files call.
using System.Data.Common;
using CreatechFramework.CommonClasses;

namespace CreatechFramework.IDatabase
{
    public interface ICreatechDatabase
    {
        void BeginTransaction();
        void CommitTransaction();
        void RollbackTransaction();
        int ExecuteNonQuery(string sql, params CreaParameter[] parameters);
        DbDataReader GetDataReader(string sql, params CreaParameter[] parameters);
        void CloseConnection();
    }
}
