/*
 * Two plain data classes: a stored profile whose Parametri is held as one string, and a history
 * row that counts bots, games, moves and errors beside its start and end times. KrajUtc is
 * nullable, so a row can lack an end time.
 */
using System;

namespace Common.Admin
{
	//Pohranjen profil.
	public class AdminBotProfil
	{
		public int ProfilId { get; set; }
		public string Ime { get; set; }
		public string Opis { get; set; }
		public string Parametri { get; set; }
		public DateTime Izmijenjeno { get; set; }
	}


	//Jedan red iz istorije rada.
	public class AdminBotSerija
	{
		public int SerijaId { get; set; }
		public string ProfilIme { get; set; }
		public int Vrsta { get; set; }
		public int Stanje { get; set; }
		public bool Zaustavi { get; set; }
		public string Verzija { get; set; }
		public DateTime PocetakUtc { get; set; }
		public DateTime? KrajUtc { get; set; }
		public string Korak { get; set; }
		public int BotovaZivih { get; set; }
		public int BotovaUkupno { get; set; }
		public int Partija { get; set; }
		public int Poteza { get; set; }
		public int Gresaka { get; set; }
		public string Napomena { get; set; }
	}
}
