/*
 * Event data that carries a single integer index, read back through Index.
 */
using System;

namespace JalviBex.Mobile.AntiVirus {
   public class IndexEventArgs : EventArgs {
      private int index;

      public int Index {
         get {
            return this.index;
         }
      }

      public IndexEventArgs(int index) {
         this.index = index;
      }
   }
}
