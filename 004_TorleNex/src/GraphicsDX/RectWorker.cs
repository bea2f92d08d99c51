/*
 * Runs one background thread that builds triangles for a slice of a rectangle or point list each
 * time a shared Barrier releases it. A caller stores the arguments with BeginWork before
 * signalling the barrier, then waits on the args' CompleteLatch and reads Result. Shutdown sets a
 * flag that the thread checks before and after each barrier wait, and Dispose joins the thread.
 */
using SharpDX.Direct2D1;
using System;
using System.Runtime.CompilerServices;
using System.Threading;

namespace TorleNex.GraphicsDX;

internal class RectWorker : IDisposable
{
    private readonly Barrier inputGate;
    private readonly Thread workerThread;
    public BuildTrianglesResult Result;
    private bool shutdown;
    private RectWorkerArgs args;

    public void BeginWork(RectWorkerArgs newArgs)
    {
        this.args = newArgs;
    }

    private void Work()
    {
        while (true)
        {
            if (shutdown)
                return;

            inputGate.SignalAndWait();

            // Checked again after the barrier, so a release that comes after Shutdown builds
            // nothing.
            if (shutdown)
                return;

            RectWorkerArgs newArgs = args; // make this thread safe
            args = default;

            Result = Rectangles2DX.BuildTriangles(newArgs);

            // Result is written before the latch is signalled, so a waiter released by the latch
            // reads this round's output.
            newArgs.CompleteLatch.Signal();
        }
    }

    public RectWorker(Barrier inputGate, int index)
    {
        this.inputGate = inputGate;
        shutdown = false;
        Result = BuildTrianglesResult.EMPTY;
        workerThread = new Thread(Work) { Name = "RectangleWorker_" + index, IsBackground = true };
        workerThread.Start();
    }

    public void Shutdown()
    {
        shutdown = true;
    }

    public void Dispose()
    {
        workerThread?.Join();
    }
}
