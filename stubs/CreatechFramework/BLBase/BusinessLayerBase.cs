// Stand-in for CreatechFramework.BLBase.BusinessLayerBase (the maker's framework, which can't be had): the members that
// the BL files call. An entity class is the table (or, for GetCustomEntities, the function) of the same name in schema dbo.
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using CreatechFramework.CommonClasses;
using CreatechFramework.IDatabase;

namespace CreatechFramework.BLBase
{
    public abstract class BusinessLayerBase
    {
        protected BusinessLayerBase(LsSession session)
            : this(session, new CreatechDatabase())
        {
        }

        protected BusinessLayerBase(LsSession session, ICreatechDatabase db)
        {
            LsSession = session;
            Db = db;
        }

        public LsSession LsSession { get; private set; }

        public ICreatechDatabase Db { get; private set; }

        /// <summary>
        /// X_ID_REF_ADI özelliği, X tablosundaki kaydın ADI alanı olarak okunur
        /// </summary>
        public T[] GetEntities<T>(string where, params CreaParameter[] parameters) where T : new()
        {
            string sql = "SELECT T.*";
            foreach (PropertyInfo p in typeof(T).GetProperties().Where(x => x.Name.EndsWith("_ID_REF_ADI")))
            {
                string tablo = p.Name.Substring(0, p.Name.Length - "_ID_REF_ADI".Length);
                sql += ", (SELECT ADI FROM dbo." + tablo + " WHERE ID = T." + tablo + "_ID) AS " + p.Name;
            }
            sql += " FROM dbo." + typeof(T).Name + " AS T";
            if (!String.IsNullOrEmpty(where))
            {
                sql += " WHERE " + where;
            }
            return Oku<T>(sql, parameters);
        }

        public T[] GetCustomEntities<T>(params CreaParameter[] parameters) where T : new()
        {
            return Oku<T>("SELECT * FROM dbo." + typeof(T).Name + "(" + String.Join(", ", parameters.Select(x => x.Name + " => @" + x.Name)) + ")", parameters);
        }

        /// <summary>
        /// ID 0 ise yeni kayıt ekler ve ID'yi doldurur, değilse kaydı günceller
        /// </summary>
        public T SaveEntity<T>(T entity)
        {
            PropertyInfo id = typeof(T).GetProperty("ID");
            PropertyInfo[] alanlar = typeof(T).GetProperties().Where(x => x.Name != "ID" && !x.Name.EndsWith("_REF_ADI") && DuzTip(x.PropertyType)).ToArray();
            List<CreaParameter> parameters = alanlar.Select(x => new CreaParameter(x.Name, x.GetValue(entity))).ToList();
            string tablo = "dbo." + typeof(T).Name;

            if ((int)id.GetValue(entity) == 0)
            {
                using (DbDataReader dr = Db.GetDataReader("INSERT INTO " + tablo + " (" + String.Join(", ", alanlar.Select(x => x.Name)) + ") VALUES (" + String.Join(", ", alanlar.Select(x => "@" + x.Name)) + ") RETURNING ID", parameters.ToArray()))
                {
                    dr.Read();
                    id.SetValue(entity, dr.GetInt32(0));
                }
                Db.CloseConnection();
            }
            else
            {
                parameters.Add(new CreaParameter("ID", id.GetValue(entity)));
                Db.ExecuteNonQuery("UPDATE " + tablo + " SET " + String.Join(", ", alanlar.Select(x => x.Name + " = @" + x.Name)) + " WHERE ID = @ID", parameters.ToArray());
            }
            return entity;
        }

        public Exception CreateException(Exception innerException, EHataTipi hataTipi, string mesaj, bool kaydet)
        {
            return new Exception(mesaj, innerException);
        }

        private T[] Oku<T>(string sql, CreaParameter[] parameters) where T : new()
        {
            List<T> list = new List<T>();
            using (DbDataReader dr = Db.GetDataReader(sql, parameters))
            {
                while (dr.Read())
                {
                    T entity = new T();
                    for (int i = 0; i < dr.FieldCount; i++)
                    {
                        PropertyInfo p = typeof(T).GetProperty(dr.GetName(i), BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                        if (p != null && !dr.IsDBNull(i))
                        {
                            p.SetValue(entity, Convert.ChangeType(dr.GetValue(i), Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
                        }
                    }
                    list.Add(entity);
                }
            }
            Db.CloseConnection();
            return list.ToArray();
        }

        private static bool DuzTip(Type tip)
        {
            tip = Nullable.GetUnderlyingType(tip) ?? tip;
            return tip.IsPrimitive || tip == typeof(string) || tip == typeof(decimal) || tip == typeof(DateTime);
        }
    }
}
