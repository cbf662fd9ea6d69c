namespace com.beltelor.LORVARELGame.Data {
  /// <summary>Where the device is, as far as geocoding can tell: its country.</summary>
  public struct GeocodeResult {
    /// <summary>ISO 3166-1 alpha-2 code as the source gives it, e.g. "us".</summary>
    public readonly string countryCode;

    public GeocodeResult(string countryCode) {
      this.countryCode = countryCode;
    }

    public override string ToString() => $"{nameof(GeocodeResult)}({countryCode})";
  }
}
