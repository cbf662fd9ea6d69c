/*
 * Runs the example program's Main with four entry names while its console output goes into a
 * StringWriter, then checks the printed text: the debug console opens, registered entries are
 * listed, unknown names get a not-found message, and known entries print their results.
 */
using System;
using System.IO;
using Xunit;

namespace com.beltelor.LORVARELGame.Tests {
  public class StartTests : EngineTest {
    [Fact]
    public void exampleOpensTheConsoleAndRunsTheNamedEntries() {
      resetGameStart();
      var output = new StringWriter();
      var stdout = Console.Out;
      Console.SetOut(output);
      try {
        Example.Program.Main(new[] {
          "LORVARELGame/Nope", "LORVARELGame/GA whitelist", "AdNet Factory/TestNetwork initialized?",
          "Android/Last Known Location Country Code"
        });
      }
      finally {
        // Restored in finally so that later tests write to the real console even if Main throws.
        Console.SetOut(stdout);
      }
      var text = output.ToString();
      Assert.Contains("Debug console open: True", text);
      // Carriage returns are stripped so that these whole-line checks also hold where lines end in
      // CRLF.
      Assert.Contains("\nLORVARELGame/App Version\n", text.Replace("\r", ""));
      Assert.Contains("\nAdNet Factory/TestNetwork init\n", text.Replace("\r", ""));
      Assert.Contains("LORVARELGame/Nope => No debug console entry 'LORVARELGame/Nope'", text);
      Assert.Contains("LORVARELGame/GA whitelist => DConsoleInvoked", text);
      Assert.Contains("Android/Last Known Location Country Code => Future(Some(Right(Some(lt))))", text);
      Assert.Contains("AdNet Factory/TestNetwork initialized? => True", text);
    }
  }
}
