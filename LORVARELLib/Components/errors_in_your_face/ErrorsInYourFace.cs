using System;
using System.Collections.Immutable;
using com.beltelor.LORVARELLib.Logger;
using UnityEngine;

namespace com.beltelor.LORVARELLib.Components.errors_in_your_face {
  /// <summary>
  /// Puts the errors that the game logs in front of the tester, so they are not missed in a
  /// log that nobody reads.
  /// </summary>
  public static class ErrorsInYourFace {
    public sealed class Init {
      readonly int maxErrors;

      /// <summary>While false, logged errors are neither kept nor shown.</summary>
      public bool enabled { get; set; }

      // The last maxErrors errors logged while enabled, oldest first.
      ImmutableList<string> errors = ImmutableList<string>.Empty;

      public Init(int maxErrors) {
        this.maxErrors = maxErrors;
        Application.logMessageReceived += onLogMessage;
      }

      void onLogMessage(string message, string backtrace, LogType type) {
        if (!enabled || !ErrorReporter.isError(type)) return;
        errors = errors.Add($"{type}: {message}");
        if (errors.Count > maxErrors) errors = errors.RemoveRange(0, errors.Count - maxErrors);
        // The view: with no screen here, the panel's new line goes to the console.
        Console.WriteLine($"[{nameof(ErrorsInYourFace)} {errors.Count}/{maxErrors}] {errors[errors.Count - 1]}");
      }
    }
  }
}
