/*
 * Posts a ping to the Sentry host named in the DSN, carrying the app name, the platform and the
 * dot-separated version. The URL keeps only the scheme, host and port of the reporting URL and
 * appends /ping, dropping the reporting path. The request is tracked by trackWWWSend, and the WWW
 * is returned so the caller can wait on it.
 */
using com.beltelor.LORVARELLib.Data;
using com.beltelor.LORVARELLib.Extensions;
using com.beltelor.LORVARELLib.Logger;
using com.beltelor.LORVARELLib.Logger.Reporting;
using com.beltelor.LORVARELLib.Reactive;


namespace com.beltelor.LORVARELGame.Vendor {
  public static class SentryAppAggregator {
    public static UnityEngine.WWW sendPing(
      SentryAPI.DSN dsn, string app, VersionNumber version, ILog log
    ) {
      var url = dsn.reportingUrl;
      var baseUrl = $"{url.Scheme}://{url.Host}:{url.Port}/ping";
      var form = new UnityEngine.WWWForm();
      form.AddField("app", app);
      form.AddField("platform", UnityEngine.Application.platform.ToString());
      form.AddField("version", version.withSeparator('.').asString);
      if (log.isDebug()) log.debug($"{nameof(SentryAppAggregator)}#{nameof(sendPing)} to {baseUrl} with {app} ({version})");
      var www = new UnityEngine.WWW(baseUrl, form);
      www.trackWWWSend("SentryAppAggregator", form);
      return www;
    }
  }
}
