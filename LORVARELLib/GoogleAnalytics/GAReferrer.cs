using System;
using com.beltelor.LORVARELLib.Functional;

namespace com.beltelor.GoogleAnalytics {
  /// <summary>The campaign an install came from, as Google Analytics' utm_* parameters.</summary>
  public sealed class GAReferrer {
    public readonly Option<string> source, medium, term, content, campaign;

    public GAReferrer(
      string source = null, string medium = null, string term = null, string content = null,
      string campaign = null
    ) {
      this.source = F.opt(source);
      this.medium = F.opt(medium);
      this.term = F.opt(term);
      this.content = F.opt(content);
      this.campaign = F.opt(campaign);
    }

    /// <summary>
    /// From an install referrer like "utm_source=google&amp;utm_medium=cpc". Unknown parameters
    /// are ignored; values are URL-decoded ('+' is a space).
    /// </summary>
    public static GAReferrer fromQueryString(string query) {
      string source = null, medium = null, term = null, content = null, campaign = null;
      // A leading '?' is dropped, so "?a=b" and "a=b" parse alike.
      foreach (var pair in query.TrimStart('?').Split('&')) {
        // Splits at the first '=' only, so a value may hold '='. A pair without '=' is skipped.
        var kv = pair.Split(new[] { '=' }, 2);
        if (kv.Length < 2) continue;
        // '+' becomes a space before unescaping, so an encoded "%2B" still yields a literal '+'.
        var value = Uri.UnescapeDataString(kv[1].Replace('+', ' '));
        // A repeated parameter keeps its last value.
        switch (Uri.UnescapeDataString(kv[0])) {
          case "utm_source": source = value; break;
          case "utm_medium": medium = value; break;
          case "utm_term": term = value; break;
          case "utm_content": content = value; break;
          case "utm_campaign": campaign = value; break;
        }
      }
      return new GAReferrer(source, medium, term, content, campaign);
    }

    public override string ToString() =>
      $"{nameof(GAReferrer)}[source: {source}, medium: {medium}, term: {term}, " +
      $"content: {content}, campaign: {campaign}]";
  }
}
