/*
 * Runs the given action each time Dispose is called; a null action does nothing.
 */
using System;

namespace NorveRel.Common
{
    public class TestFinisher: IDisposable
    {
        private readonly Action finish;

        public TestFinisher(Action finish)
        {
            this.finish = finish;
        }
        public void Dispose()
        {
            finish?.Invoke();
        }
    }
}
