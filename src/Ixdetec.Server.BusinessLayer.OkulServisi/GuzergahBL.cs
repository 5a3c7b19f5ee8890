/*
 * Lists and saves GUZERGAH records by delegating to the BusinessLayerBase helpers GetEntities and
 * SaveEntity. Any exception from either call is caught and rethrown as the exception
 * CreateException builds, with the original exception, a framework error type and a fixed message.
 */
using Ixdetec.Server.DataClasses.OkulServisi;
using CreatechFramework.BLBase;
using CreatechFramework.CommonClasses;
using CreatechFramework.IDatabase;
using System;
namespace Ixdetec.Server.BusinessLayer.OkulServisi
{
    public class GuzergahBL : BusinessLayerBase
    {
        public GuzergahBL(LsSession session) : base(session)
        { }

        /// <summary>
        /// Also hands the database to the base class.
        /// </summary>
        public GuzergahBL(LsSession session, ICreatechDatabase db) : base(session, db)
        {
        }

        public GUZERGAH[] GetGuzergahlar()
        {
            try
            {
                return GetEntities<GUZERGAH>(null, null);
            }
            catch (Exception ex)
            {
                // Rethrowing the built exception keeps the original as its first argument.
                throw CreateException(
                ex,
                EHataTipi.FrameworkHatasi,
                "Güzergahlar listelenemedi. Listeleme işlemi sırasında hata oluştu.",
                true); 
            }

        }
        public GUZERGAH SaveGuzergah(GUZERGAH data)
        {
            try
            {
                // Data goes to SaveEntity unchecked, null included, and the caller gets back
                // whatever it returns.
                return SaveEntity(data);
            }
            catch (Exception ex)
            {
                throw CreateException(
                    ex,
                    EHataTipi.FrameworkHatasi,
                    "Güzergah Kaydedilemedi.",
                    true
                    );
            }
        }



    }
}
