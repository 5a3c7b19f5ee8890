/*
 * Contract that resolves a cihazId string to one TABLET_SABITLER record.
 */
using Ixdetec.Server.DataClasses.OkulServisi;

namespace Ixdetec.Server.IBusinessLayer.IOkulServisi
{
    public interface ITabletBL
    {
        TABLET_SABITLER GetTabletSabitler(string cihazId);
    }
}
