/*
 * Reads student bus action records tied to one hostess, relying on the base class for session,
 * database access, entity queries and exception wrapping.
 */
#region

using System;
using CreatechFramework.BLBase;
using CreatechFramework.CommonClasses;
using CreatechFramework.IDatabase;
using Ixdetec.Server.DataClasses.OkulServisi;
using Ixdetec.Server.IBusinessLayer.IOkulServisi;

#endregion

namespace Ixdetec.Server.BusinessLayer.OkulServisi
{
    public class ServisHostesBL : BusinessLayerBase, IServisHostesBL
    {
        public ServisHostesBL(LsSession session)
            : base(session)
        {
        }

        /// <summary>
        /// Passes a caller-supplied database to the base instead of leaving the base to choose one
        /// from the session.
        /// </summary>
        public ServisHostesBL(LsSession session, ICreatechDatabase db)
            : base(session, db)
        {
        }

        public OGRENCI_SERVIS_EYLEM[] GetHostesYolculukKontrol(int hostesId)
        {
            try
            {
                // The hostess ID is bound as the @HOSTES_ID parameter rather than built into the
                // filter text, and only rows whose EYLEM is 'BINDI' match.
                return
                    GetEntities<OGRENCI_SERVIS_EYLEM>("HOSTES_ID = @HOSTES_ID AND EYLEM = 'BINDI' AND EYLEM <> 'INDI'",
                        new CreaParameter("@HOSTES_ID", hostesId));
            }
            catch (Exception ex)
            {
                // Any query failure is turned into the exception that CreateException builds and
                // thrown, so callers never get an empty array in its place.
                throw CreateException(ex, EHataTipi.Bilgi, "Öğrenci servis eylem kaydedilemedi", true);
            }
        }
    }
}
