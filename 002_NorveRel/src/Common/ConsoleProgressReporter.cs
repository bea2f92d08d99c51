/*
 * Console progress sink: each report is stored and, when not null, printed as the prompt followed
 * by the percentage of Maximum reached. Cancellation is not supported, because IsCancelled and
 * Cancel return false. As a result, CanContinue just records any given progress and returns true.
 */
using System;
using System.Runtime.CompilerServices;
using Qualara.IO;
using Qualara.Threading;
using JetBrains.Annotations;

namespace NorveRel.Common {
  public class ConsoleProgressReporter: ConsoleErrorLogger, ICancellableTask, IProgress<ProgressInfo> {
    private readonly string prompt;

    public ConsoleProgressReporter(string prompt) {
      this.prompt = prompt;
    }

    private ProgressInfo _progress;

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public void Report(ProgressInfo value) {
      Progress = value;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool IsCancelled() {
      return false;
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool Cancel() {
      return false;
    }

    public ProgressInfo Progress {
      [MethodImpl(MethodImplOptions.AggressiveInlining)] get => _progress;

      [MethodImpl(MethodImplOptions.AggressiveInlining)] set {
        _progress = value;
        if (value != null) {
          // Multiplying by 100d forces double arithmetic; Progress 25 of Maximum 200 prints
          // "12.50%".
          Console.WriteLine(@"{0}: {1:N2}%", prompt, value.Progress * 100d / value.Maximum);
        }
      }
    }

    [MethodImpl(MethodImplOptions.AggressiveInlining)]
    public bool CanContinue([CanBeNull] ProgressInfo progress) {
      if (IsCancelled()) {
        return false;
      }

      if (progress != null) {
        Progress = progress;
      }

      return true;
    }
  }
}
