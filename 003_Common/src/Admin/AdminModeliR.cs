/*
 * More admin data classes: tournament rules and payouts, tasks with club progress, mail sequences
 * with their phases, player reports, clubs, and request objects for a player action, a setting
 * change, a login and a test mail. They hold only auto-properties. Lists start empty, and the only
 * non-default starting value is PoslatMejl being true. The action, setting and test-mail requests
 * each repeat the same AdminId, AdminNick and Ip fields beside their own.
 */
using System;
using System.Collections.Generic;

namespace Common.Admin
{
	//Turniri i nagrade.
	public class AdminTurniri
	{
		public List<AdminNagradaRed> Pravila { get; set; } = new List<AdminNagradaRed>();
		public List<AdminIsplataRed> Isplate { get; set; } = new List<AdminIsplataRed>();
	}


	public class AdminNagradaRed
	{
		public string Period { get; set; }
		/// <summary>
		/// BrojIgraca is text here and in AdminIsplataRed, not an int as in the game rows.
		/// </summary>
		public string BrojIgraca { get; set; }
		public int Kombinacija { get; set; }
		public string Metrika { get; set; }
		public string Nagrada { get; set; }
		public string Stanje { get; set; }
	}


	public class AdminIsplataRed
	{
		public string Period { get; set; }
		public string BrojIgraca { get; set; }
		public int Kombinacija { get; set; }
		public string Metrika { get; set; }
		/// <summary>
		/// Kad is a non-nullable DateTime, so a row built without it holds DateTime.MinValue.
		/// </summary>
		public DateTime Kad { get; set; }
		public string Detalji { get; set; }
	}


	//Zadaci i bedževi.
	public class AdminZadaci
	{
		public string Period { get; set; }
		public int IgracaSaNapretkom { get; set; }
		public int PreuzetihNagrada { get; set; }
		public List<AdminZadatakRed> Izabrani { get; set; } = new List<AdminZadatakRed>();
		public List<AdminKlubZadatakRed> Klubovi { get; set; } = new List<AdminKlubZadatakRed>();
	}


	public class AdminZadatakRed
	{
		public int Grupa { get; set; }
		public string Id { get; set; }
		public string Metrika { get; set; }
		public int Cilj { get; set; }
		public int Nagrada { get; set; }
		public int Rijesili { get; set; }
	}


	public class AdminKlubZadatakRed
	{
		public int ClubId { get; set; }
		public string Ime { get; set; }
		public int Rijeseno { get; set; }
		/// <summary>
		/// Rijeseno and Prag are separate ints. Nothing here compares them or derives Isplaceno
		/// from them.
		/// </summary>
		public int Prag { get; set; }
		public bool Isplaceno { get; set; }
	}


	//Mejlovi.
	public class AdminMejlovi
	{
		public bool ReengageUkljucen { get; set; }
		public bool NajaveUkljucene { get; set; }
		public int PendingBonusa { get; set; }
		public int OdjavljenihUkupno { get; set; }
		public List<AdminMailNiz> Nizovi { get; set; } = new List<AdminMailNiz>();
		public List<AdminBrojRed> Najave { get; set; } = new List<AdminBrojRed>();
	}


	public class AdminMailNiz
	{
		public string Kljuc { get; set; }
		public string Naziv { get; set; }
		public string Opis { get; set; }
		public List<AdminMailFaza> Faze { get; set; } = new List<AdminMailFaza>();
	}


	public class AdminMailFaza
	{
		public string Kljuc { get; set; }
		public string Naziv { get; set; }
		public string Opis { get; set; }
		public int Broj { get; set; }
		/// <summary>
		/// PoslatMejl starts true, so a phase created without setting it reports true rather than
		/// the bool default of false.
		/// </summary>
		public bool PoslatMejl { get; set; } = true;
	}


	public class AdminMailIgrac
	{
		public int PlayerId { get; set; }
		public string Nick { get; set; }
		public string Email { get; set; }
		/// <summary>
		/// Both times are nullable, so either may be missing for a player.
		/// </summary>
		public DateTime? Kad { get; set; }
		public DateTime? ZadnjiPutViden { get; set; }
	}


	public class AdminBrojRed
	{
		public string Ime { get; set; }
		public int Broj { get; set; }
	}


	//Prijave igrača.
	public class AdminPrijavaRed
	{
		public int Id { get; set; }
		public DateTime Kad { get; set; }
		public int PrijavioId { get; set; }
		public string PrijavioNick { get; set; }
		public int Vrsta { get; set; }
		public string VrstaIme { get; set; }
		public int MetaId { get; set; }
		public string MetaOpis { get; set; }
		public int Razlog { get; set; }
		public string Komentar { get; set; }
		public string Snimak { get; set; }
		public bool Sakriveno { get; set; }
		public int BrojPrijavilaca { get; set; }
	}


	//Klubovi za pregled.
	public class AdminKlubRed
	{
		public int ClubId { get; set; }
		public string Ime { get; set; }
		public string Tag { get; set; }
		public int AdminId { get; set; }
		public string AdminNick { get; set; }
		public int Clanova { get; set; }
		public int Kapacitet { get; set; }
		public int Nivo { get; set; }
		public int Kasa { get; set; }
		public DateTime Kreiran { get; set; }
		public bool Ugasen { get; set; }
	}


	//Akcije nad igračem.
	public class AdminIgracAkcija
	{
		public int AdminId { get; set; }
		public string AdminNick { get; set; }
		public string Ip { get; set; }
		public string Razlog { get; set; }
		/// <summary>
		/// Iznos and Dana default to 0, so an action that does not set them still carries 0.
		/// </summary>
		public int Iznos { get; set; }
		public int Dana { get; set; }
		/// <summary>
		/// These three are nullable, so a request can leave each one unset, which is distinct from
		/// false. NuliraKartone is a plain bool and is always true or false.
		/// </summary>
		public bool? Banovan { get; set; }
		public bool? Sistemski { get; set; }
		public bool? Admin { get; set; }
		public bool NuliraKartone { get; set; }
	}


	//Promjena postavke iz sjenice.
	public class AdminPostavkaZahtjev
	{
		public int AdminId { get; set; }
		public string AdminNick { get; set; }
		public string Ip { get; set; }
		public string Kljuc { get; set; }
		/// <summary>
		/// Vrijednost is text whatever the setting's type, matching AdminPostavka.Vrijednost.
		/// </summary>
		public string Vrijednost { get; set; }
	}


	//Svježa prijava u sjenicu.
	public class AdminLoginZahtjev
	{
		public string Nick { get; set; }
		public string Pass { get; set; }
		public string Ip { get; set; }
	}


	//Probno slanje mejla.
	public class AdminMailTestZahtjev
	{
		public int AdminId { get; set; }
		public string AdminNick { get; set; }
		public string Ip { get; set; }
		public string Email { get; set; }
		public string Jezik { get; set; }
		public string Vrsta { get; set; }
	}
}
