/*
 * Looks up the fixed settings of a tablet by its device id and fills in the route rows of the
 * service vehicle tied to that record. Any failure is wrapped through CreateException with a fixed
 * message.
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
    public class TabletBL : BusinessLayerBase, ITabletBL
    {
        public TabletBL(LsSession session)
            : base(session)
        {
        }

        public TabletBL(LsSession session, ICreatechDatabase db)
            : base(session, db)
        {
        }

        public TABLET_SABITLER GetTabletSabitler(string cihazId)
        {
            try
            {
                // If several TABLET_SABITLER rows share the device id, only the first one returned
                // is used; no match gives null rather than an exception.
                TABLET_SABITLER[] data = GetEntities<TABLET_SABITLER>("CIHAZ_ID = @CIHAZ_ID", new CreaParameter("@CIHAZ_ID", cihazId));
                if (data != null && data.Length > 0)
                {
                    TABLET_SABITLER model = data[0];
                    // The routes are loaded with a second query keyed on the SERVIS_ARACI_ID of
                    // the matched row, so the returned model carries its vehicle's
                    // SERVIS_ARACI_GUZERGAHLARI rows in GUZERGAHLAR.
                    model.GUZERGAHLAR = GetEntities<SERVIS_ARACI_GUZERGAHLARI>("SERVIS_ARAC_ID = @SERVIS_ARAC_ID", new CreaParameter("SERVIS_ARAC_ID", data[0].SERVIS_ARACI_ID));
                    return model;
                }
                return null;
            }
            catch (Exception ex)
            {
                throw CreateException(ex, EHataTipi.Bilgi, "Tablet sabitleri listelenemedi. Listeleme işlemi sırasında hata oluştu.", true);
            }
        }
    }
}
