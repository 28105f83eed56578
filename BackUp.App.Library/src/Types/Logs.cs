/*
 * Lists the numeric codes for log events that ApiPostData.code carries.
 */
using System;

namespace BackUp.App.Library.Types
{
    public class Logs
    {
        /// <summary>
        /// Every member has a fixed explicit value, and the values are sparse: 2, 14, 20, 21 and 30
        /// are unused, and later groups start at 100, 201 and 300. Json.NET writes enums as numbers
        /// unless configured otherwise, so renumbering a member changes its serialized value.
        /// Casting an unlisted integer gives a value that matches no member.
        /// </summary>
        public enum Type
        {
            BirHataOlustuYedeklemeYapilamiyor = 1,
            OtuzGündeneskiolanbackupdosyalarınızsilinemiyor = 3,
            KlasorlerSilinemiyor = 4,
            BulutaGondermeIslemiBaslatilamiyor = 5,
            DigerDepalamaBirimlerineDosyalarKopyalanamiyor = 6,
            AlinanBackuplarSikistirildi = 7,
            AlinanYedeklerSikistiriliyor = 8,
            YedeklemeSqlSunucuTarafındaTamamlandi = 9,
            YedeklemeBaslatiliyor = 10,
            BulutUzerineDepolamaBaslatildi = 11,
            BulutUzerineBasariylaEklendi = 12,
            BulutUzerineAktarimdaBirHataIleKarsilasildi = 13,
            LisansBilgilerinizDogrulanamadigindanBulutUzerineAktarımYapilamaz = 15,
            YedeklemeBaslatilamiyorDiskAlaninizYetersiz = 16,
            YedeklemeBaslatilamadi = 17,
            YedeklemeAyarlarinizKaydedilmistir = 18,
            YedeklemeAyarlarinizKaydedilemiyor = 19,
            BulutUzerineAktarimYapilamadiTekrarDeneniyor = 22,
            YedeklemeAyarlarinizWebOfisUzerindenDegistirildi = 23,
            FtpUzerineBasariylaEklendi = 24,
            FtpUzerineDepolamaBaslatildi = 25,
            FtpUzerineAktarimYapilamadi5dkSonraTekrarDeneyecek = 26,
            FtpUzerineAktarimdaBirHataIleKarsilasildi = 27,
            YedeklemeAyarlarinizWebGuncellemedeHataIleKarsilasti = 28,
            ServislerBaslatilamiyor = 29,
            BulutUzerineAktarimYapilamiyor = 31,
            FtpUzerineAktarimYapilamiyor = 32,
            UygulamanizYeniVersiyonaGuncellenmistir = 100,
            ZamanlanmisYedeklemeYapilamadigiAlgilandi = 101,
            YedekAlinanArsivHatali = 201,
            ArsivKontrolEdiliyor = 202,
            ArsivKontrolEdildiSorunBulunamadi = 203,
            BelirtilenKlasorDosyaYedeklemeIcinKullanilamiyor = 300
        }
    }
}
