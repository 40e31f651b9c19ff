/*
 * Gives a fixed shuffled order of the numbers 0 to numItems-1 and steps through it in a loop,
 * keeping both the shuffle seed and the position in the application settings so the same order and
 * place come back on the next run. Moving forward or back saves the new position and raises
 * PropertyChanged for Current.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace StreamLib.Tuna
{
    internal class RandomSequence : INotifyPropertyChanged
    {
        private readonly int numItems;

        private IList<int> sequence;

        private int currentIndex;
        public RandomSequence(int numItems = 10)
        {
            this.numItems = numItems;
            this.currentIndex = Properties.Settings.Default.RandomSequenceIndex;
            // The stored index is brought into range and written back before use; with 10 items, a
            // stored 12 becomes 2.
            LoopAndSaveCurrentIndex();

            int seed = Properties.Settings.Default.RandomSequenceSeed;
            // A negative stored seed is taken to mean none has been chosen yet; whole seconds
            // since 1970 UTC become the seed and are saved, so later runs rebuild the same order.
            if (seed < 0)
            {
                seed = (int) (DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                while (seed < 0)
                    seed += int.MaxValue;
                Properties.Settings.Default.RandomSequenceSeed = seed;
                Properties.Settings.Default.Save();
            }

            Random r = new Random(seed);
            // Each number is sorted by a random key drawn from r, so the same seed always gives
            // the same permutation.
            sequence = Enumerable.Range(0, numItems).OrderBy(i => r.Next()).ToList();
        }

        public int Current
        {
            get { return sequence[currentIndex]; }
        }

        public void MoveNext()
        {
            currentIndex++;
            LoopAndSaveCurrentIndex();
            NotifyPropertyChanged("Current");
        }

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }

        public void MovePrevious()
        {
            currentIndex--;
            LoopAndSaveCurrentIndex();
            NotifyPropertyChanged("Current");
        }

        /// <summary>
        /// Wraps in both directions (with 10 items, -1 becomes 9 and 10 becomes 0) and saves the
        /// settings on every move.
        /// </summary>
        private void LoopAndSaveCurrentIndex()
        {
            while (currentIndex < 0)
                currentIndex += this.numItems;
            currentIndex %= this.numItems;
            Properties.Settings.Default.RandomSequenceIndex = currentIndex;
            Properties.Settings.Default.Save();
        }

        public event PropertyChangedEventHandler PropertyChanged;


        /// <summary>
        /// Raises the change for Current without moving, so listeners can read the first value.
        /// </summary>
        public void Init()
        {
            NotifyPropertyChanged("Current");
        }
    }
}
