// Stand-in for UnityEngine's WWW and WWWForm: a real HTTP POST of the form
// (application/x-www-form-urlencoded) through HttpClient, started at construction. The
// stand-in-only `completion` task lets the host await the answer.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine {
  public class WWWForm {
    readonly List<string> fields = new List<string>();

    public void AddField(string fieldName, string value) =>
      fields.Add(WebUtility.UrlEncode(fieldName) + "=" + WebUtility.UrlEncode(value));

    public byte[] data => Encoding.UTF8.GetBytes(string.Join("&", fields));
  }

  public class WWW {
    static readonly HttpClient client = new HttpClient();

    public string url { get; }
    public bool isDone { get; private set; }
    /// Null on success; the status line for a non-success answer, else the failure's message.
    public string error { get; private set; }
    public string text { get; private set; } = "";
    /// Stand-in only: completes when the answer (or the failure) is in.
    public Task completion { get; }

    public WWW(string url, WWWForm form) {
      this.url = url;
      var content = new ByteArrayContent(form.data);
      content.Headers.Add("Content-Type", "application/x-www-form-urlencoded");
      completion = post(content);
    }

    async Task post(HttpContent content) {
      try {
        using (var response = await client.PostAsync(url, content).ConfigureAwait(false)) {
          text = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
          if (!response.IsSuccessStatusCode)
            error = $"{(int) response.StatusCode} {response.ReasonPhrase}";
        }
      }
      catch (Exception e) {
        error = e.Message;
      }
      isDone = true;
    }
  }
}
