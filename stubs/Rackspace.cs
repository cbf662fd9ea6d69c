// Stand-in for the Rackspace.Collections.Immutable namespace: an empty namespace, because the
// runtime's System.Collections.Immutable holds these collections.
namespace Rackspace.Collections.Immutable { }
