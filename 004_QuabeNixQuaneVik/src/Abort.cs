/*
 * Collects abort requests, each pairing a deployment with a snapshot of computer names, in one
 * shared list guarded by a lock. GetAll hands all pending requests to the caller and empties the
 * list, so each request is returned only once.
 */
using System.Collections.Generic;
using System.Linq;

// ReSharper disable CheckNamespace

namespace QuabeNix.QuaneVik {
  internal sealed class Abort {
    private static readonly List<Abort> Aborts = new List<Abort>();
    internal IEnumerable<string> Computers { get; private set; }
    internal Deployment Deployment { get; private set; }

    internal static void Add(Deployment deployment, IEnumerable<string> computers) {
      lock (Aborts) {
        Aborts.Add(new Abort {Deployment = deployment, Computers = computers.ToArray()});
      }
    }

    internal static IEnumerable<Abort> GetAll() {
      lock (Aborts) {
        var items = Aborts.ToArray();
        Aborts.Clear();
        return items;
      }
    }
  }
}
