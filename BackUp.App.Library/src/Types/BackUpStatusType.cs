/*
 * Enumerates backup progress stages numbered 0 to 3 in order, nested in a class so they read as
 * BackUpStatusType.Type.
 */
using Newtonsoft.Json;
using System;

namespace BackUp.App.Library.Types
{
    public class BackUpStatusType
    {
        public enum Type
        {
            Baslangic = 0,
            SqlYedekAliniyor = 1,
            YedeklerSikistiriliyor = 2,
            BulutUzerineAktariliyor = 3
        };
    }
}
