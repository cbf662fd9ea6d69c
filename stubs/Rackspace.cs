// Stand-in for the Rackspace.Collections.Immutable namespace: an empty namespace, because the
// runtime's System.Collections.Immutable holds these collections.
namespace Rackspace.Collections.Immutable {
  // A namespace without types does not reach the compiled assembly, and `using` it would fail.
  static class NamespaceMarker { }
}
