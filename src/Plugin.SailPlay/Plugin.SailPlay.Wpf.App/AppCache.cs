/*
 * Guest emails keyed by order id, usable from any thread.
 */
using System;
using System.Collections.Concurrent;

namespace Plugin.SailPlay.App;

public class AppCache
{
    public ConcurrentDictionary<Guid, string> GuestEmails { get; } = new ConcurrentDictionary<Guid, string>();
}
