using System.Collections.Immutable;
using System.Diagnostics;
using System.Text.RegularExpressions;
using com.beltelor.LORVARELLib.Android.Bindings.java.lang;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.LORVARELLib.Logger {
  /// <summary>
  /// One frame of a backtrace, in the engine's "Namespace.Class:method" form. The frames of the
  /// engine's logged messages and those generated here look alike.
  /// </summary>
  public struct BacktraceElem {
    public struct FileInfo {
      public readonly string file;
      public readonly int lineNo;

      public FileInfo(string file, int lineNo) {
        this.file = file;
        this.lineNo = lineNo;
      }

      public override string ToString() => $"{file}:{lineNo}";
    }

    public readonly string method;
    public readonly Option<FileInfo> fileInfo;

    public BacktraceElem(string method, Option<FileInfo> fileInfo) {
      this.method = method;
      this.fileInfo = fileInfo;
    }

    public override string ToString() {
      var m = method;
      return fileInfo.fold(m, fi => $"{m} (at {fi})");
    }

    /// <summary>
    /// The backtrace of the caller. skipFrames = 0 starts at the frame that calls this.
    /// </summary>
    public static ImmutableList<BacktraceElem> generateFromHere(int skipFrames) {
      var b = ImmutableList.CreateBuilder<BacktraceElem>();
      // + 1 leaves this method out.
      foreach (var frame in new StackTrace(skipFrames + 1, true).GetFrames()) {
        var m = frame.GetMethod();
        if (m == null) continue;
        var file = frame.GetFileName();
        b.Add(new BacktraceElem(
          $"{m.DeclaringType?.FullName ?? "<unknown>"}:{m.Name}",
          file == null ? Option<FileInfo>.None : F.some(new FileInfo(file, frame.GetFileLineNumber()))
        ));
      }
      return b.ToImmutable();
    }

    // Engine lines look like "Ns.Class:Method(Type) (at Assets/File.cs:12)"; .NET lines like
    // "   at Ns.Class.Method(Type a) in /path/File.cs:line 12".
    static readonly Regex unityLine = new Regex(@"^(?<m>[^(]+?)\s*(\(.*?\))?\s*\(at (?<f>.+):(?<l>\d+)\)$");
    static readonly Regex dotnetLine = new Regex(@"^at (?<m>[^(]+?)\s*(\(.*?\))?( in (?<f>.+):line (?<l>\d+))?$");

    /// <summary>Reads the stack trace that the engine hands out with a logged message.</summary>
    public static ImmutableList<BacktraceElem> parseUnityBacktrace(string backtrace) {
      var b = ImmutableList.CreateBuilder<BacktraceElem>();
      if (backtrace == null) return b.ToImmutable();
      foreach (var raw in backtrace.Split('\n')) {
        var s = raw.Trim();
        if (s.Length == 0) continue;
        var m = unityLine.Match(s);
        if (!m.Success) m = dotnetLine.Match(s);
        if (m.Success) {
          var f = m.Groups["f"];
          b.Add(new BacktraceElem(
            m.Groups["m"].Value,
            f.Success ? F.some(new FileInfo(f.Value, int.Parse(m.Groups["l"].Value))) : Option<FileInfo>.None
          ));
        }
        else {
          var paren = s.IndexOf('(');
          b.Add(new BacktraceElem(paren > 0 ? s.Substring(0, paren).Trim() : s, Option<FileInfo>.None));
        }
      }
      return b.ToImmutable();
    }

    /// <summary>The frame as Java's StackTraceElement, the form Android crash reporters take.</summary>
    public StackTraceElement asAndroid() {
      // "Ns.Class:method" splits at the colon; a plain "Ns.Class.method" at the last dot.
      var idx = method.LastIndexOf(':');
      if (idx < 0) idx = method.LastIndexOf('.');
      var declaringClass = idx < 0 ? "" : method.Substring(0, idx);
      var methodName = idx < 0 ? method : method.Substring(idx + 1);
      return new StackTraceElement(
        declaringClass, methodName,
        fileInfo.fold(default(string), fi => fi.file), fileInfo.fold(-1, fi => fi.lineNo)
      );
    }
  }
}
