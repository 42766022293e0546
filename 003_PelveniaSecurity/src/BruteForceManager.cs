/*
 * Tracks failed login attempts per request host and reports a host as brute forcing when more than
 * ten distinct failed values fall within the last minute. IncreaseFailedLogin records attempts,
 * and IsBruteForcing prunes the expired ones and decides. Both methods lock the same dictionary,
 * so the per-host lists, which are plain List instances, are only changed under that lock. Pruning
 * happens only in IsBruteForcing, so entries build up until it is called for that host.
 */
namespace Pelvenia.Security
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;

    public class FailedAttempt
    {
        public String TokenOrPassword { get; set; }
        public DateTimeOffset AttemptTimestamp { get; set; }
    }

    public class BruteForceManager : IDisposable
    {
        public void Dispose()
        {
            _failedAttempts.Clear();
        }

        /// <summary>
        /// Maps a request host to its recorded attempts. When pruning leaves a host's list empty,
        /// IsBruteForcing removes that host's key.
        /// </summary>
        public ConcurrentDictionary<String, List<FailedAttempt>> _failedAttempts = new ConcurrentDictionary<String, List<FailedAttempt>>();

        public Boolean IsBruteForcing(String reqHost)
        {
            lock (_failedAttempts)
            {
                if (_failedAttempts.ContainsKey(reqHost))
                {
                    // Attempts older than one minute are dropped first, so only the last minute
                    // counts toward the limit.
                    var expired = _failedAttempts[reqHost].Where(fa => fa.AttemptTimestamp < DateTimeOffset.Now.AddMinutes(-1)).ToList();

                    if (expired.Any())
                    {
                        foreach (var item in expired)
                        {
                            _failedAttempts[reqHost].Remove(item);
                        }
                    }

                    var failedAttempts = _failedAttempts[reqHost];

                    if (failedAttempts.Any())
                    {
                        // Example: eleven distinct values in the last minute give true, while ten
                        // give false.
                        if (failedAttempts.Count() > 10) // More than 10 attempts in less than 1 mn
                            return true;
                    }
                    else
                    {
                        List<FailedAttempt> val = null;
                        _failedAttempts.TryRemove(reqHost, out val);
                    }
                }

                return false;
            }
        }

        public void IncreaseFailedLogin(String reqHost, String tokenOrPassword)
        {
            lock (_failedAttempts)
            {
                if (_failedAttempts.ContainsKey(reqHost))
                {
                    var failedAttemps = _failedAttempts[reqHost];
                    // A repeated value only refreshes its timestamp, so retrying one wrong
                    // password keeps that host's count at one.
                    var existingAttempt = failedAttemps.Where(fa => fa.TokenOrPassword == tokenOrPassword).FirstOrDefault();
                    if (existingAttempt != null)
                    {
                        existingAttempt.AttemptTimestamp = DateTimeOffset.Now;
                    }
                    else
                    {
                        failedAttemps.Add(new FailedAttempt { TokenOrPassword = tokenOrPassword, AttemptTimestamp = DateTimeOffset.Now });
                    }
                }
                else
                {
                    _failedAttempts[reqHost] = new List<FailedAttempt> { new FailedAttempt { TokenOrPassword = tokenOrPassword, AttemptTimestamp = DateTimeOffset.Now } };
                }
            }
        }
    }
}
