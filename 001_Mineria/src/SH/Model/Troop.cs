/*
 * Models a stack of one troop type with an amount and a level, plus static helpers over troop
 * collections: merging and subtracting stacks, totalling units and loads, and choosing the leading
 * troop. Stacks are matched by Type only; Level is carried along but never used to tell stacks
 * apart. Load and leading-troop values come from per-type data read through ICellProvider.GetCell
 * or Player.Current.GetCell.
 */
using System;
using System.Collections.Generic;
using Mineria.Data;
using fastJSON;

namespace SH.Model
{
    public class Troop : ObservableEntity
    {
        public const int TROOP_TYPE_MINOTAUR = 0;
        public const int TROOP_TYPE_ARCHER = 1;
        public const int TROOP_TYPE_KNIGHT = 2;
        public const int TROOP_TYPE_CANNON_BOY = 3;
        public const int TROOP_TYPE_MAGE = 4;
        public const int TROOP_TYPE_MINION = 5;
        public const int TROOP_TYPE_DRAGON = 6;
        public const int TROOP_TYPE_DESTROYER = 7;
        public const int TROOP_TYPE_ANGEL = 8;
        public const int TROOP_TYPE_BUILDER = 9;
        public const int TROOP_TYPE_NPC_WARRIOR = 10;
        public const int TROOP_TYPE_NPC_ARCHER = 11;
        
        [SerializedName("A")]
        public int Type;

        /// <summary>
        /// The setter goes through _SetProperty, so the += in AddTroop also passes through it.
        /// </summary>
        [SerializedName("B")]
        public long Amount { get { return _amount; } set { _SetProperty(StringTable.Get2(1990700645), ref _amount, value); } }
        
        [Transient]
        private long _amount;

        [SerializedName("C")]
        public int Level;

        public Troop()
        {
            
        }
        
        /// <summary>
        /// Merges into the first stack of the same type by adding Amount; the incoming Level is
        /// ignored. If no stack matches, a clone is appended, so the container never holds the
        /// caller's object. Setting troop to null marks the merge as done for the check after the
        /// loop.
        /// </summary>
        public static void AddTroop(IList<Troop> container, Troop troop)
        {
            foreach (Troop container_troop in container)
            {
                if (container_troop.Type == troop.Type)
                {
                    container_troop.Amount += troop.Amount;
                    troop = null;
                    
                    break;
                }
            }
            
            if (troop != null)
                container.Add((Troop)troop.Clone());
        }
        
        public static void RemoveTroop(IList<Troop> container, Troop troop, bool removeWhenZero)
        {
            foreach (Troop container_troop in container)
            {
                if (container_troop.Type == troop.Type)
                {
                    // The subtraction is capped at what the stack holds, so 5 minus 8 leaves 0,
                    // never a negative amount. Only the first stack of the type is touched, and
                    // nothing happens if there is none. The break after Remove leaves the loop
                    // before the enumerator moves on from the changed list.
                    container_troop.Amount = container_troop.Amount - Math.Min(container_troop.Amount, troop.Amount);
                    if (container_troop.Amount == 0)
                    {
                        if (removeWhenZero)
                            container.Remove(container_troop);
                    }

                    break;
                }
            }
        }
        
        /// <summary>
        /// Merges each entry in order through AddTroop, so same-type entries in the list collapse
        /// into one stack.
        /// </summary>
        public static void AddTroops(IList<Troop> container, IList<Troop> list)
        {
            foreach (Troop t in list)
            {
                AddTroop(container, t);
            }
        }
        
        /// <summary>
        /// Per-unit load comes from GetCell(type, 0), the level-0 data, whatever the troop's Level.
        /// Null arrays and null entries add nothing. For example, 10 units at load 5 plus 3 units
        /// at load 20 give 110.
        /// </summary>
        public static long CalculateResourceLoad(Troop[] troops, ICellProvider reference)
        {
            long load = 0;
            if (troops != null)
            {
                for (int i = 0; i < troops.Length; i++)
                {
                    if (troops[i] != null)
                    {
                        load += reference.GetCell(troops[i].Type, 0).ResourceLoad * troops[i].Amount;
                    }
                }
            }
            return load;
        }
        
        /// <summary>
        /// Same summation as CalculateResourceLoad, using GoldLoad.
        /// </summary>
        public static long CalculateGoldLoad(Troop[] troops, ICellProvider reference)
        {
            long load = 0;
            if (troops != null)
            {
                for (int i = 0; i < troops.Length; i++)
                {
                    if (troops[i] != null)
                    {
                        load += reference.GetCell(troops[i].Type, 0).GoldLoad * troops[i].Amount;
                    }
                }
            }
            return load;
        }
        
        /// <summary>
        /// Sums Amount and skips null entries. A null list gives 0. The array overload below works
        /// the same way.
        /// </summary>
        public static long CalculateUnitCount(IList<Troop> troops)
        {
            long unitCount = 0;
            if (troops != null)
            {
                for (int i = 0; i < troops.Count; i++)
                {
                    if (troops[i] != null)
                    {
                        unitCount += troops[i].Amount;
                    }
                }
            }
            return unitCount;
        }
        
        public static long CalculateUnitCount(Troop[] troops)
        {
            long unitCount = 0;
            if (troops != null)
            {
                for (int i = 0; i < troops.Length; i++)
                {
                    if (troops[i] != null)
                    {
                        unitCount += troops[i].Amount;
                    }
                }
            }
            return unitCount;
        }
        
        public static void RemoveZeroTroops(IList<Troop> params_troops)
        {
            // The index advances only when nothing is removed, because RemoveAt shifts the next
            // entry into slot i.
            int i = 0;
            while (i < params_troops.Count)
            {
                if (params_troops[i].Amount == 0)
                {
                    params_troops.RemoveAt(i);
                }
                else
                    i++;
            }
        }
        
        public static long GetTroopCountByType(IList<Troop> troops, int type)
        {
            // Adds up every stack of the type, so duplicate stacks are all counted.
            long count = 0;
            for (int i = 0; i < troops.Count; i++)
            {
                if (troops[i].Type == type)
                {
                    count += troops[i].Amount;
                }
            }

            return count;
        }
        
        public static List<Troop> CopyTroops(IList<Troop> troops)
        {
            // Builds new Troop objects, so changing a copy leaves the originals unchanged.
            List<Troop> copy = new List<Troop>();
            for (int i = 0; i < troops.Count; i++)
            {
                copy.Add(new Troop() { Type = troops[i].Type, Amount = troops[i].Amount, Level = troops[i].Level });
            }
            return copy;
        }

        public static GridCell GetLeadingTroop(Troop[] troops)
        {
            // Falls back to GetCell(0, 0) when the array is null or holds only nulls. Otherwise it
            // uses the type and level of the first non-null troop.
            GridCell leadingTroop = Player.Current.GetCell(0, 0);
            if (troops != null)
            {
                for (int i = 0; i < troops.Length; i++)
                {
                    if (troops[i] != null)
                    {
                        leadingTroop = Player.Current.GetCell(troops[i].Type, troops[i].Level);
                        break;
                    }
                }
            }
            return leadingTroop;
        }
    }
}
