/*
 * Tracks one worker group of the task queue: how many workers it allows and how many are running
 * now, plus the user data its workers share and the factory that builds that data.
 */
using System;
using System.Runtime.CompilerServices;

namespace Qualara.Threading {
   internal class Bucket : IBucket {
      internal int MaxThreads { get; private set; }
      public object UserData { get; internal set; }
      public string Name { get; private set; }
      internal Func<object> CreateUserData { get; private set; }

      int currentThreads;

      internal int CurrentThreads {
         get { return currentThreads; }
         // Counts outside 0..MaxThreads throw. A negative maxThreads therefore already fails in
         // the constructor, when it sets the count to zero.
         set {
            if (value < 0) throw new InvalidOperationException("Min threads already reached for bucket " + this);
            if (value > MaxThreads) throw new InvalidOperationException("Max threads exceeded for bucket " + this);
            currentThreads = value;
         }
      }

      public Bucket(int maxThreads, string name, Func<object> createUserData) {
         MaxThreads = maxThreads;
         Name = name;

         UserData = null;
         CreateUserData = createUserData;
         CurrentThreads = 0;
      }

      public override string ToString() {
         return Name;
      }
   }
}
