// Stand-in for CreatechFramework.CommonClasses (the maker's framework, which can't be had): the members that the BL files use.
using System;

namespace CreatechFramework.CommonClasses
{
    public class LsSession
    {
        public int LS_FIRMA_ID { get; set; }
        public int KULLANICI_ID { get; set; }
    }

    public class CreaParameter
    {
        public CreaParameter(string name, object value)
        {
            Name = name.TrimStart('@');
            Value = value ?? DBNull.Value;
        }

        public string Name { get; private set; }
        public object Value { get; private set; }
    }

    public enum EHataTipi
    {
        FrameworkHatasi,
        Bilgi,
        DATABASE
    }
}
