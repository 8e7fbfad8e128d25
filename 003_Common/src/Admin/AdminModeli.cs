/*
 * Plain data classes that carry admin results and rows from the code that fills them to the code
 * that reads them: a login result, a summary of counts, player lists and player detail, token and
 * game rows, log and audit entries, settings grouped into sections, action outcomes, visits, token
 * economy and offers. The larger classes nest the smaller row classes, for example the player
 * detail holds a list row as its basic part. Every list property starts as an empty list rather
 * than null, so a new object can be filled with Add calls straight away. AdminIshod is the only
 * class with behaviour: two factory methods that set its success flag.
 */
using System;
using System.Collections.Generic;

namespace Common.Admin
{
	//Odgovor prijave za admin sjenicu.
	public class AdminLoginResult
	{
		public bool Ok { get; set; }
		public int PlayerId { get; set; }
		public string Nick { get; set; }
		public string Razlog { get; set; }
	}


	//Pregled osnovnih brojeva za pultu.
	public class AdminPregled
	{
		public string Verzija { get; set; }
		public string Okruzenje { get; set; }
		/// <summary>
		/// PokrenutUtc is a plain DateTime and nothing here enforces UTC, so whoever fills it must
		/// supply a UTC value for the name to hold.
		/// </summary>
		public DateTime PokrenutUtc { get; set; }
		/// <summary>
		/// RadiVec is text, not a TimeSpan, so any formatting of the running time is done where the
		/// object is filled.
		/// </summary>
		public string RadiVec { get; set; }
		public bool BazaOk { get; set; }
		public int BazaMs { get; set; }
		public int Online { get; set; }
		public int IgracaUkupno { get; set; }
		public int IgracaNovihDanas { get; set; }
		public int IgracaNeverifikovanih { get; set; }
		public int IgracaBanovanih { get; set; }
		public int IgracaUBrisanju { get; set; }
		public int PartijaCeka { get; set; }
		public int PartijaUToku { get; set; }
		public int PartijaZavrsenoDanas { get; set; }
		public int PotezaDanas { get; set; }
		public int Greske24h { get; set; }
		public int Upozorenja24h { get; set; }
		/// <summary>
		/// These four lists start empty, so a summary with nothing to report carries empty lists
		/// rather than null.
		/// </summary>
		public List<AdminLogRed> ZadnjeGreske { get; set; } = new List<AdminLogRed>();
		public List<AdminIntegracija> Integracije { get; set; } = new List<AdminIntegracija>();
		public List<AdminServisRed> Servisi { get; set; } = new List<AdminServisRed>();
		public List<string> Online5 { get; set; } = new List<string>();
	}


	//Vanjske veze i da li su podešene.
	public class AdminIntegracija
	{
		public string Ime { get; set; }
		public bool Podeseno { get; set; }
		public string Napomena { get; set; }
	}


	//Stanje pozadinskih servisa.
	public class AdminServisRed
	{
		public string Ime { get; set; }
		public string Opis { get; set; }
		public bool Radi { get; set; }
	}


	//Red za listu igrača u sjenici.
	public class AdminIgracRed
	{
		public int PlayerId { get; set; }
		public string Nick { get; set; }
		public string Email { get; set; }
		public string Country { get; set; }
		public int Tokeni { get; set; }
		/// <summary>
		/// PremiumDo, ZadnjiPutViden and UBrisanjuOd are nullable and stay null when no value is
		/// known. The plain bools and ints beside them default to false and 0.
		/// </summary>
		public DateTime? PremiumDo { get; set; }
		public bool Verifikovan { get; set; }
		public bool Banovan { get; set; }
		public bool Sistemski { get; set; }
		public bool Admin { get; set; }
		public int ZutiKartoni { get; set; }
		public DateTime? ZadnjiPutViden { get; set; }
		public DateTime? UBrisanjuOd { get; set; }
		public bool Online { get; set; }
		public int Partija { get; set; }
	}


	//Odgovor pretrage igrača.
	public class AdminIgraciOdgovor
	{
		public int Ukupno { get; set; }
		public List<AdminIgracRed> Igraci { get; set; } = new List<AdminIgracRed>();
	}


	//Kompletan prikaz igrača za sjenicu.
	public class AdminIgracDetalj
	{
		/// <summary>
		/// Osnovno has no initializer, so it stays null until it is set, unlike the lists below
		/// that start empty.
		/// </summary>
		public AdminIgracRed Osnovno { get; set; }
		public DateTime? VerifikovanUtc { get; set; }
		public string Jezik { get; set; }
		public string ReferralKod { get; set; }
		public int PozvaoMe { get; set; }
		public string PozvaoMeNick { get; set; }
		public int Pobjeda { get; set; }
		public int Poraza { get; set; }
		public int Napustanja { get; set; }
		public List<AdminTokenRed> Transakcije { get; set; } = new List<AdminTokenRed>();
		public List<AdminPartijaRed> Partije { get; set; } = new List<AdminPartijaRed>();
		public List<string> Klubovi { get; set; } = new List<string>();
		public List<string> Bedzevi { get; set; } = new List<string>();
		public List<AdminAuditRed> Revizija { get; set; } = new List<AdminAuditRed>();
	}


	//Jedna transakcija tokena u profilu igrača.
	public class AdminTokenRed
	{
		public DateTime Kad { get; set; }
		/// <summary>
		/// Tip holds the raw number and TipIme a separate text form, and nothing here keeps them in
		/// step. The same pairing appears in AdminPartijaRed (Tip and Status) and AdminLogRed
		/// (Nivo), so both halves must be filled together.
		/// </summary>
		public int Tip { get; set; }
		public string TipIme { get; set; }
		public int Iznos { get; set; }
		public int Smjer { get; set; }
		public int KontekstId { get; set; }
	}


	//Jedna partija u profilu igrača.
	public class AdminPartijaRed
	{
		public int GameId { get; set; }
		public int Tip { get; set; }
		public string TipIme { get; set; }
		public int Status { get; set; }
		public string StatusIme { get; set; }
		public int BrojIgraca { get; set; }
		public int Kombinacija { get; set; }
		public int Rangiranost { get; set; }
		public DateTime Kreirana { get; set; }
		public DateTime? Pocela { get; set; }
		public DateTime? Zavrsena { get; set; }
		/// <summary>
		/// Igraci is one string here, whereas AdminIgraciOdgovor carries players as a typed list.
		/// </summary>
		public string Igraci { get; set; }
		public int VrijemePoPotezu { get; set; }
		public int Poteza { get; set; }
	}


	//Jedan upis u log servera.
	public class AdminLogRed
	{
		public int Id { get; set; }
		public DateTime Kad { get; set; }
		public int Nivo { get; set; }
		public string NivoIme { get; set; }
		public int IgracId { get; set; }
		public string Metod { get; set; }
		public string Poruka { get; set; }
	}


	//Jedan upis u reviziju izmjena iz sjenice.
	public class AdminAuditRed
	{
		public int Id { get; set; }
		public DateTime Kad { get; set; }
		public string AdminNick { get; set; }
		public string Ip { get; set; }
		public string Akcija { get; set; }
		public string Meta { get; set; }
		public string Staro { get; set; }
		public string Novo { get; set; }
		public string Opis { get; set; }
	}


	//Jedna postavka u sjenici.
	public class AdminPostavka
	{
		/// <summary>
		/// Vrijednost and IzFajla are kept as text whatever Tip says. Min and Max are nullable, so
		/// either bound may be absent.
		/// </summary>
		public string Kljuc { get; set; }
		public string Naslov { get; set; }
		public string Opis { get; set; }
		public string Tip { get; set; }
		public string Vrijednost { get; set; }
		public string IzFajla { get; set; }
		public bool IzBaze { get; set; }
		public int? Min { get; set; }
		public int? Max { get; set; }
		public DateTime? Izmijenjeno { get; set; }
		public string IzmijenioNick { get; set; }
	}


	//Sekcija postavki u sjenici.
	public class AdminPostavkeSekcija
	{
		public string Ime { get; set; }
		public string Opis { get; set; }
		public List<AdminPostavka> Postavke { get; set; } = new List<AdminPostavka>();
	}


	//Odgovor za stranicu postavki.
	public class AdminPostavkeOdgovor
	{
		public List<AdminPostavkeSekcija> Sekcije { get; set; } = new List<AdminPostavkeSekcija>();
	}


	//Odgovor na akciju.
	public class AdminIshod
	{
		public bool Ok { get; set; }
		public string Poruka { get; set; }


		/// <summary>
		/// Ok is set to true and the message defaults to null; for example Uspjeh() gives Ok true
		/// and no Poruka.
		/// </summary>
		public static AdminIshod Uspjeh(string poruka = null)
		{
			return new AdminIshod { Ok = true, Poruka = poruka };
		}


		/// <summary>
		/// Ok is set to false and the message has no default, so every call must pass one, although
		/// a null argument is still stored as null.
		/// </summary>
		public static AdminIshod Greska(string poruka)
		{
			return new AdminIshod { Ok = false, Poruka = poruka };
		}
	}


	//Posjete i izvori.
	public class AdminPosjete
	{
		public int Danas { get; set; }
		public int Sedam { get; set; }
		public int Trideset { get; set; }
		public int Ukupno { get; set; }
		/// <summary>
		/// Izvori and Vrste share the name-and-count row, while pages and days have their own row
		/// shapes.
		/// </summary>
		public List<AdminPosjetaRed> Izvori { get; set; } = new List<AdminPosjetaRed>();
		public List<AdminPosjetaRed> Vrste { get; set; } = new List<AdminPosjetaRed>();
		public List<AdminPosjetaStranica> Stranice { get; set; } = new List<AdminPosjetaStranica>();
		public List<AdminPosjetaDan> PoDanima { get; set; } = new List<AdminPosjetaDan>();
	}


	public class AdminPosjetaRed
	{
		public string Ime { get; set; }
		public int Broj { get; set; }
	}


	public class AdminPosjetaStranica
	{
		public string Vrsta { get; set; }
		public string Sta { get; set; }
		public int Broj { get; set; }
	}


	public class AdminPosjetaDan
	{
		public string Dan { get; set; }
		public int Broj { get; set; }
	}


	//Ekonomija tokena.
	public class AdminEkonomija
	{
		/// <summary>
		/// The totals here are int, while the per-type and per-day flows use long for their
		/// amounts.
		/// </summary>
		public int UkupnoUOpticaju { get; set; }
		public int IzdatoUkupno { get; set; }
		public int PotroseneUkupno { get; set; }
		public int UplataBroj { get; set; }
		public int UplataCenti { get; set; }
		public List<AdminTokProtok> PoTipu { get; set; } = new List<AdminTokProtok>();
		public List<AdminDanProtok> PoDanima { get; set; } = new List<AdminDanProtok>();
	}


	public class AdminTokProtok
	{
		public int Tip { get; set; }
		public string TipIme { get; set; }
		public int Smjer { get; set; }
		/// <summary>
		/// Iznos is long while Broj is int, so the amount can hold values beyond int range.
		/// </summary>
		public long Iznos { get; set; }
		public int Broj { get; set; }
	}


	public class AdminDanProtok
	{
		public DateTime Dan { get; set; }
		public long Priliv { get; set; }
		public long Odliv { get; set; }
	}


	//Ponude i trgovina.
	public class AdminPonude
	{
		public List<AdminPonudaRed> Promo { get; set; } = new List<AdminPonudaRed>();
		public List<AdminPonudaRed> Akcije { get; set; } = new List<AdminPonudaRed>();
	}


	public class AdminPonudaRed
	{
		/// <summary>
		/// Id is a string here, unlike the int ids in the other row classes. VaziDo is nullable, so
		/// an offer may carry no end date.
		/// </summary>
		public string Id { get; set; }
		public string Opis { get; set; }
		public int Tokena { get; set; }
		public int CijenaCenti { get; set; }
		public DateTime? VaziDo { get; set; }
		public bool Aktivna { get; set; }
		public int Preuzeli { get; set; }
	}
}
