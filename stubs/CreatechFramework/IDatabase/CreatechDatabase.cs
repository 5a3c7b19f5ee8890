// Stand-in for the maker's SQL Server database class: runs the BL files' T-SQL on PostgreSQL through Npgsql, one
// connection per instance, after rewriting only SELECT TOP n, DELETE X WHERE, <db>.dbo. names and CONVERT(NVARCHAR(n), x).
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using CreatechFramework.CommonClasses;
using Npgsql;

namespace CreatechFramework.IDatabase
{
    public class CreatechDatabase : ICreatechDatabase
    {
        private readonly NpgsqlConnection baglanti;
        private NpgsqlTransaction islem;

        public CreatechDatabase()
            : this(Environment.GetEnvironmentVariable("CREATECH_DB") ?? "Host=localhost;Database=okul_servis;Username=ixdetec;Password=ixdetec")
        {
        }

        public CreatechDatabase(string connectionString)
        {
            baglanti = new NpgsqlConnection(connectionString);
        }

        public void BeginTransaction()
        {
            Ac();
            islem = baglanti.BeginTransaction();
        }

        public void CommitTransaction()
        {
            islem.Commit();
            IslemiBitir();
        }

        public void RollbackTransaction()
        {
            if (islem == null)
            {
                return;
            }
            islem.Rollback();
            IslemiBitir();
        }

        public int ExecuteNonQuery(string sql, params CreaParameter[] parameters)
        {
            using (NpgsqlCommand komut = Komut(sql, parameters))
            {
                try
                {
                    return komut.ExecuteNonQuery();
                }
                finally
                {
                    CloseConnection();
                }
            }
        }

        public DbDataReader GetDataReader(string sql, params CreaParameter[] parameters)
        {
            return Komut(sql, parameters).ExecuteReader();
        }

        public void CloseConnection()
        {
            if (islem == null)
            {
                baglanti.Close();
            }
        }

        /// <summary>
        /// T-SQL'in PostgreSQL'de karşılığı olmayan kalıplarını çevirir
        /// </summary>
        public static string Cevir(string sql)
        {
            sql = Regex.Replace(sql, @"^(\s*SELECT\s+)TOP\s+(\d+)\s+(.*)$", "$1$3\nLIMIT $2", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            sql = Regex.Replace(sql, @"\bDELETE\s+(?!FROM\b)(\w+)\s+WHERE\b", "DELETE FROM $1 WHERE", RegexOptions.IgnoreCase);
            sql = Regex.Replace(sql, @"\b\w+\.dbo\.", "dbo.", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"CONVERT\(\s*NVARCHAR\(\d+\)\s*,\s*([^()]+?)\s*\)", "CAST($1 AS TEXT)", RegexOptions.IgnoreCase);
        }

        private NpgsqlCommand Komut(string sql, CreaParameter[] parameters)
        {
            Ac();
            NpgsqlCommand komut = new NpgsqlCommand(Cevir(sql), baglanti, islem);
            foreach (CreaParameter parameter in parameters ?? new CreaParameter[0])
            {
                komut.Parameters.AddWithValue(parameter.Name, parameter.Value);
            }
            return komut;
        }

        private void Ac()
        {
            if (baglanti.State != ConnectionState.Open)
            {
                baglanti.Open();
            }
        }

        private void IslemiBitir()
        {
            islem.Dispose();
            islem = null;
            baglanti.Close();
        }
    }
}
