/*
 * Holds the state of one turn's dice: up to six nullable die values, a hold flag for each die and
 * the number of throws made. It also scores the current faces for a chosen row. Setters raise
 * PropertyChanged so bound views follow changes. BaciKockice rolls the free dice and
 * ResetujKockice returns everything to the empty start. GetValues first tallies the faces into the
 * shared brojevi array and then hands off to one scoring helper. Several of those helpers consume
 * or zero parts of the tally, so every scoring pass must begin with a fresh tally, which GetValues
 * does.
 */
using System.ComponentModel;

namespace Common
{
    public class Kockice : INotifyPropertyChanged
    {
        /// <summary>
        /// Throws made in the current turn; BaciKockice stops counting at 3 and ResetujKockice sets
        /// it back to 0.
        /// </summary>
        int brojBacanja = 0;
        public int BrojBacanja
        {
            get { return brojBacanja; }
            // Both names are raised because PreostalaBacanja is computed from this field and has
            // no setter that could notify for itself.
            set { brojBacanja = value; NotifyPropertyChanged("BrojBacanja");NotifyPropertyChanged("PreostalaBacanja"); }
        }

        /// <summary>
        /// Remaining throws, clamped at zero: 0 throws gives 3, 2 gives 1, and any value of 3 or
        /// more gives 0.
        /// </summary>
        public int PreostalaBacanja { get { int b = 3 - brojBacanja; if (b < 0) return 0; else return b; } }
        /// <summary>
        /// A null die has not been thrown yet this turn; BaciKockice only ever stores values from 1
        /// to 6.
        /// </summary>
        int? kocka1;
        public int? Kocka1
        {
            get { return kocka1; }
            set { kocka1 = value; NotifyPropertyChanged("Kocka1"); }
        }
        int? kocka2;
        public int? Kocka2
        {
            get { return kocka2; }
            set { kocka2 = value; NotifyPropertyChanged("Kocka2"); }
        }
        int? kocka3;
        public int? Kocka3
        {
            get { return kocka3; }
            set { kocka3 = value; NotifyPropertyChanged("Kocka3"); }
        }
        int? kocka4;
        public int? Kocka4
        {
            get { return kocka4; }
            set { kocka4 = value; NotifyPropertyChanged("Kocka4"); }
        }
        int? kocka5;
        public int? Kocka5
        {
            get { return kocka5; }
            set { kocka5 = value; NotifyPropertyChanged("Kocka5"); }
        }
        int? kocka6;
        public int? Kocka6
        {
            get { return kocka6; }
            set { kocka6 = value; NotifyPropertyChanged("Kocka6"); }
        }
        bool kockaLock1 = false;
        public bool KockaLock1
        {
            get { return kockaLock1; }
            // While the die is null the write is dropped silently and no notification is raised,
            // so a die can only be held once it shows a value.
            set { if (Kocka1 != null) { kockaLock1 = value; NotifyPropertyChanged("KockaLock1"); } }
        }
        bool kockaLock2 = false;
        public bool KockaLock2
        {
            get { return kockaLock2; }
            set { if (Kocka2 != null) { kockaLock2 = value; NotifyPropertyChanged("KockaLock2"); } }
        }
        bool kockaLock3 = false;
        public bool KockaLock3
        {
            get { return kockaLock3; }
            set { if (Kocka3 != null) { kockaLock3 = value; NotifyPropertyChanged("KockaLock3"); } }
        }
        bool kockaLock4 = false;
        public bool KockaLock4
        {
            get { return kockaLock4; }
            set { if (Kocka4 != null) { kockaLock4 = value; NotifyPropertyChanged("KockaLock4"); } }
        }
        bool kockaLock5 = false;
        public bool KockaLock5
        {
            get { return kockaLock5; }
            set { if (Kocka5 != null) { kockaLock5 = value; NotifyPropertyChanged("KockaLock5"); } }
        }
        bool kockaLock6 = false;
        public bool KockaLock6
        {
            get { return kockaLock6; }
            set { if (Kocka6 != null) { kockaLock6 = value; NotifyPropertyChanged("KockaLock6"); } }
        }
        /// <summary>
        /// Set true at the start of each throw and cleared if any counted die was held during it;
        /// the setter raises no notification.
        /// </summary>
        bool isRucnoBacanje = false;
        public bool IsRucnoBacanje { get { return isRucnoBacanje; } set { isRucnoBacanje = value; } }
        /// <summary>
        /// Only a value of 6 or more brings the sixth die into throws and tallies; below that
        /// Kocka6 and KockaLock6 are ignored there.
        /// </summary>
        public int BrojKockica { get; set; } = 6;

        public Kockice()
        {
            // Brings a new instance to the empty start-of-turn state, the same state used between
            // turns.
            ResetujKockice();
        }

        public event PropertyChangedEventHandler PropertyChanged;
        void NotifyPropertyChanged(string property)
        {
            // The handler is null when nothing has subscribed, so the check avoids invoking an
            // empty event.
            if (PropertyChanged != null) PropertyChanged(this, new PropertyChangedEventArgs(property));
        }

        /// <summary>
        /// Count of dice per face, indexed by face value 1 to 6, with index 0 unused; popuniBrojeve
        /// refills it and the scoring helpers consume it.
        /// </summary>
        int[] brojevi = new int[7];
        /// <summary>
        /// Number of dice that makszbir and minzbir add up, so with six dice one die is always left
        /// out of those sums.
        /// </summary>
        const int MAXZBIRKOCKICA = 5;
    


        public void BaciKockice()
        {
            // After the third throw further calls change nothing, not even the counter.
            if (BrojBacanja >= 3) return;
            var rnd = System.Random.Shared;
            BrojBacanja++;
            // Assume every die is rolled; any held die below clears the flag, so it stays true
            // only when all counted dice were rolled.
            isRucnoBacanje = true;

            // Next has an exclusive upper bound, so this yields 1 to 6; a held die keeps its
            // previous value.
            if (!KockaLock1) Kocka1 = rnd.Next(1, 7);
            else isRucnoBacanje = false;

            if (!KockaLock2) Kocka2 = rnd.Next(1, 7);
            else isRucnoBacanje = false;

            if (!KockaLock3) Kocka3 = rnd.Next(1, 7);
            else isRucnoBacanje = false;

            if (!KockaLock4) Kocka4 = rnd.Next(1, 7);
            else isRucnoBacanje = false;

            if (!KockaLock5) Kocka5 = rnd.Next(1, 7);
            else isRucnoBacanje = false;

            // The sixth die is rolled, and its hold can clear the flag, only when six dice are in
            // play.
            if (BrojKockica >= 6)
            {
                if (!KockaLock6) Kocka6 = rnd.Next(1, 7);
                else isRucnoBacanje = false;
            }
        }

        public void ResetujKockice()
        {
            // Holds are cleared while the dice still hold values; once a die is null the hold
            // setter ignores writes, so the reverse order would leave stale holds.
            KockaLock1 = false;
            KockaLock2 = false;
            KockaLock3 = false;
            KockaLock4 = false;
            KockaLock5 = false;
            KockaLock6 = false;

            Kocka1 = null;
            Kocka2 = null;
            Kocka3 = null;
            Kocka4 = null;
            Kocka5 = null;
            Kocka6 = null;
            BrojBacanja = 0;
            // Written through the field, so no notification is raised for this flag.
            isRucnoBacanje = false;
        }

        /// <summary>
        /// Locks are cleared first, as in ResetujKockice, while the old dice still hold values. Dice
        /// are then copied before locks for the same reason: a lock is only accepted once its die
        /// holds a value. If the source die is null, the lock write is ignored and the die is free.
        /// </summary>
        public void PreuzmiStanje(Kockice izvor)
        {
            // A null source leaves the current state untouched.
            if (izvor == null) return;

            KockaLock1 = false;
            KockaLock2 = false;
            KockaLock3 = false;
            KockaLock4 = false;
            KockaLock5 = false;
            KockaLock6 = false;

            Kocka1 = izvor.Kocka1;
            Kocka2 = izvor.Kocka2;
            Kocka3 = izvor.Kocka3;
            Kocka4 = izvor.Kocka4;
            Kocka5 = izvor.Kocka5;
            Kocka6 = izvor.Kocka6;
            KockaLock1 = izvor.KockaLock1;
            KockaLock2 = izvor.KockaLock2;
            KockaLock3 = izvor.KockaLock3;
            KockaLock4 = izvor.KockaLock4;
            KockaLock5 = izvor.KockaLock5;
            KockaLock6 = izvor.KockaLock6;
            BrojBacanja = izvor.BrojBacanja;
            // Copied through the field, so no notification is raised, unlike the properties above.
            isRucnoBacanje = izvor.IsRucnoBacanje;
        }

        /// <summary>
        /// Returns 0 while the first die is still empty. Otherwise it retallies the faces and
        /// dispatches on the row, so changes a previous helper made to brojevi never carry over.
        /// Row types without a case also score 0.
        /// </summary>
        public int GetValues(RowTyps rowTyps)
        {
            if (Kocka1 == null) return 0;

            popuniBrojeve();
            int kombinacija = 0;
            switch (rowTyps)
            {
                case RowTyps.kecevi:
                    {
                        // Number rows score count times face, e.g. faces 1,1,3,5,1 give 3 for ones
                        // and 5 for fives.
                        kombinacija = brojevi[1];
                    }
                    break;
                case RowTyps.dvojke:
                    {
                        kombinacija = brojevi[2] * 2;
                    }
                    break;
                case RowTyps.trojke:
                    {
                        kombinacija = brojevi[3] * 3;
                    }
                    break;
                case RowTyps.cetvorke:
                    {
                        kombinacija = brojevi[4] * 4;
                    }
                    break;
                case RowTyps.petice:
                    {
                        kombinacija = brojevi[5] * 5;
                    }
                    break;
                case RowTyps.sestice:
                    {
                        kombinacija = brojevi[6] * 6;
                    }
                    break;
                case RowTyps.maksimum:
                    {
                        kombinacija = makszbir();
                    }
                    break;
                case RowTyps.minimum:
                    {
                        kombinacija = minzbir();
                    }
                    break;
                case RowTyps.skala:
                    {
                        kombinacija = isSkala();
                    }
                    break;
                case RowTyps.triling:
                    {
                        kombinacija = isTriling();
                    }
                    break;
                case RowTyps.full:
                    {
                        kombinacija = isFullHouse();
                    }
                    break;
                case RowTyps.poker:
                    {
                        kombinacija = isPoker();
                    }
                    break;
                case RowTyps.jamb:
                    {
                        kombinacija = isYamb();
                    }
                    break;
            }

            return kombinacija;
        }

        /// <summary>
        /// Zeroes the tally, then counts each non-null die; each die value must be 1 to 6 to be a
        /// valid index.
        /// </summary>
        void popuniBrojeve()
        {
            brojevi[1] = 0;
            brojevi[2] = 0;
            brojevi[3] = 0;
            brojevi[4] = 0;
            brojevi[5] = 0;
            brojevi[6] = 0;

            if (Kocka1 != null)
                brojevi[(int)Kocka1]++;
            if (Kocka2 != null)
                brojevi[(int)Kocka2]++;
            if (Kocka3 != null)
                brojevi[(int)Kocka3]++;
            if (Kocka4 != null)
                brojevi[(int)Kocka4]++;
            if (Kocka5 != null)
                brojevi[(int)Kocka5]++;
            if (BrojKockica >= 6)
                if (Kocka6 != null)
                    brojevi[(int)Kocka6]++;

        }

        
        /// <summary>
        /// Takes the highest remaining face five times, e.g. 6,6,5,2,1,3 gives 6+6+5+3+2 = 22. It
        /// decrements brojevi as it goes, so the tally is spent afterwards, and with fewer than
        /// five dice the extra passes add nothing.
        /// </summary>
        private int makszbir()
        {
            int suma = 0;
            for (var i = 0; i < MAXZBIRKOCKICA; i++)
            {
                if (brojevi[6] > 0)
                {
                    suma += 6;
                    brojevi[6]--;
                }
                else if (brojevi[5] > 0)
                {
                    suma += 5;
                    brojevi[5]--;
                }
                else if (brojevi[4] > 0)
                {
                    suma += 4;
                    brojevi[4]--;
                }
                else if (brojevi[3] > 0)
                {
                    suma += 3;
                    brojevi[3]--;
                }
                else if (brojevi[2] > 0)
                {
                    suma += 2;
                    brojevi[2]--;
                }
                else if (brojevi[1] > 0)
                {
                    suma += 1;
                    brojevi[1]--;
                }
            }
            return suma;
        }

        /// <summary>
        /// Mirror of makszbir taking the lowest remaining face: 6,6,5,2,1,3 gives 1+2+3+5+6 = 17.
        /// </summary>
        private int minzbir()
        {
            int suma = 0;

            for (var i = 0; i < MAXZBIRKOCKICA; i++)
            {
                if (brojevi[1] > 0)
                {
                    suma += 1;
                    brojevi[1]--;
                }
                else if (brojevi[2] > 0)
                {
                    suma += 2;
                    brojevi[2]--;
                }
                else if (brojevi[3] > 0)
                {
                    suma += 3;
                    brojevi[3]--;
                }
                else if (brojevi[4] > 0)
                {
                    suma += 4;
                    brojevi[4]--;
                }
                else if (brojevi[5] > 0)
                {
                    suma += 5;
                    brojevi[5]--;
                }
                else if (brojevi[6] > 0)
                {
                    suma += 6;
                    brojevi[6]--;
                }
            }

            return suma;
        }

        /// <summary>
        /// Reads brojevi as filled by GetValues. Either run, 1 to 5 or 2 to 6, gives 66, minus 10
        /// for each throw after the first: 66 on the first throw, 56 on the second and 46 on the
        /// third.
        /// </summary>
        public int isSkala()
        {
            int kombinacija = 0;
            if (brojevi[1] > 0 && brojevi[2] > 0 && brojevi[3] > 0 && brojevi[4] > 0 && brojevi[5] > 0)
                kombinacija = 66;
            if (brojevi[2] > 0 && brojevi[3] > 0 && brojevi[4] > 0 && brojevi[5] > 0 && brojevi[6] > 0)
                kombinacija = 66;
            if (kombinacija == 66)
                kombinacija -= (BrojBacanja - 1) * 10;
            return kombinacija;
        }

        /// <summary>
        /// Uses the highest face with at least three dice and scores three times that face plus 20,
        /// e.g. 5,5,5,5,2 gives 15+20 = 35. The count for that face is zeroed, and the result is 0
        /// when no face qualifies.
        /// </summary>
        public int isTriling()
        {
            int kombinacija = 0;
            if (brojevi[6] > 2)
            {
                kombinacija += 18;
                brojevi[6] = 0;
            }
            else if (brojevi[5] > 2)
            {
                kombinacija += 15;
                brojevi[5] = 0;
            }
            else if (brojevi[4] > 2)
            {
                kombinacija += 12;
                brojevi[4] = 0;
            }
            else if (brojevi[3] > 2)
            {
                kombinacija += 9;
                brojevi[3] = 0;
            }
            else if (brojevi[2] > 2)
            {
                kombinacija += 6;
                brojevi[2] = 0;
            }
            else if (brojevi[1] > 2)
            {
                kombinacija += 3;
                brojevi[1] = 0;
            }
            if (kombinacija > 0)
                kombinacija += 20;
            return kombinacija;
        }

        /// <summary>
        /// The triple face is zeroed before the pair is searched, so it can't also serve as the
        /// pair. For example, 4,4,4,6,6 gives 12+12+30 = 54, while five equal dice give 0 because
        /// no second face remains.
        /// </summary>
        int isFullHouse()
        {
            int max3 = NajvecaGrupa(3);
            if (max3 == 0) return 0;

            brojevi[max3] = 0;

            int max2 = NajvecaGrupa(2);
            if (max2 == 0) return 0;

            return max3 * 3 + max2 * 2 + 30;
        }

        /// <summary>
        /// Scans from 6 down and returns the first face with at least koliko dice; 0 means none
        /// qualifies, which can't clash with a face value.
        /// </summary>
        int NajvecaGrupa(int koliko)
        {
            for (int i = 6; i >= 1; i--)
                if (brojevi[i] >= koliko)
                    return i;

            return 0;
        }

        /// <summary>
        /// Four of a kind scores four times the face plus 40, e.g. 2,2,2,2,5 gives 8+40 = 48; five
        /// or six matching dice score the same.
        /// </summary>
        public int isPoker()
        {
            int kombinacija = 0;
            if (brojevi[6] > 3)
            {
                kombinacija += 24;
                brojevi[6] = 0;
            }
            else if (brojevi[5] > 3)
            {
                kombinacija += 20;
                brojevi[5] = 0;
            }
            else if (brojevi[4] > 3)
            {
                kombinacija += 16;
                brojevi[4] = 0;
            }
            else if (brojevi[3] > 3)
            {
                kombinacija += 12;
                brojevi[3] = 0;
            }
            else if (brojevi[2] > 3)
            {
                kombinacija += 8;
                brojevi[2] = 0;
            }
            else if (brojevi[1] > 3)
            {
                kombinacija += 4;
                brojevi[1] = 0;
            }
            if (kombinacija > 0)
                kombinacija += 40;
            return kombinacija;
        }

        /// <summary>
        /// Five of a kind scores five times the face plus 50, e.g. five sixes give 30+50 = 80; six
        /// matching dice score the same.
        /// </summary>
        public int isYamb()
        {
            int kombinacija = 0;
            if (brojevi[6] > 4)
            {
                kombinacija += 30;
                brojevi[6] = 0;
            }
            else if (brojevi[5] > 4)
            {
                kombinacija += 25;
                brojevi[5] = 0;
            }
            else if (brojevi[4] > 4)
            {
                kombinacija += 20;
                brojevi[4] = 0;
            }
            else if (brojevi[3] > 4)
            {
                kombinacija += 15;
                brojevi[3] = 0;
            }
            else if (brojevi[2] > 4)
            {
                kombinacija += 10;
                brojevi[2] = 0;
            }
            else if (brojevi[1] > 4)
            {
                kombinacija += 5;
                brojevi[1] = 0;
            }
            if (kombinacija > 0)
                kombinacija += 50;
            return kombinacija;
        }
    }
}
