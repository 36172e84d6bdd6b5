/*
 * Resolves targets in DNS on a background worker that starts in the constructor and loops for the
 * object's lifetime. Start queues a target and Stop dequeues it, both under a lock on the pending
 * list. The worker reports each result through ProgressChanged, which assigns it to the target's
 * DnsLookup property.
 */
using QuabeNix.Foundation;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System;

namespace QuabeNix.QuaneVik
{
	internal sealed class DnsLookup
	{
		private readonly BackgroundWorker _dnsLookupWorker = new BackgroundWorker();
		private readonly List<TargetViewModel> _pending = new List<TargetViewModel>();

		public DnsLookup()
		{
			_dnsLookupWorker.WorkerReportsProgress = true;
			_dnsLookupWorker.DoWork += DnsLookupWorker_DoWork;
			_dnsLookupWorker.ProgressChanged += DnsLookupWorker_ProgressChanged;
			_dnsLookupWorker.RunWorkerAsync();
		}

		private void DnsLookupWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			while(true)
			{
				try
				{
					TargetViewModel target = GetPendingLookup();
					if(target != null)
					{
						// An in-progress result is reported before the lookup, which may block.
						_dnsLookupWorker.ReportProgress(0, new DnsLookupViewModel(target));
						try
						{
							IPHostEntry ipHostEntry = Dns.GetHostEntry(target.Name);
							_dnsLookupWorker.ReportProgress(0, new DnsLookupViewModel(target, ipHostEntry));
							continue;
						}
						catch(Exception ex)
						{
							if(ex is SocketException)
							{
								// NoData and HostNotFound become a plain "not found" message; any
								// other error is reported as thrown.
								if(((SocketException)ex).ErrorCode.IsOneOf((int)SocketError.NoData, (int)SocketError.HostNotFound))
								{
									_dnsLookupWorker.ReportProgress(0, new DnsLookupViewModel(target, new Exception("Computer not found in DNS")));
									continue;
								}
							}
							_dnsLookupWorker.ReportProgress(0, new DnsLookupViewModel(target, ex));
							continue;
						}
					}
				}
				catch(Exception ex)
				{
					Log.Current.Warning(ex);
				}
				// The sleep is reached only when nothing was pending or an unexpected error was
				// logged, because every finished lookup continues straight away.
				Thread.Sleep(TimeSpan.FromMilliseconds(250));
			}
		}

		private static void DnsLookupWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			DnsLookupViewModel result = (DnsLookupViewModel)e.UserState;
			result.Target.DnsLookup = result;
		}

		private TargetViewModel GetPendingLookup()
		{
			lock(_pending)
			{
				// Takes the lowest name, ignoring case; with an empty list the result is null and
				// Remove(null) removes nothing.
				TargetViewModel result = _pending.OrderBy(item => item.Name.ToLower()).FirstOrDefault();
				_pending.Remove(result);
				return result;
			}
		}

		public void Start(TargetViewModel item)
		{
			lock(_pending)
			{
				_pending.Add(item);
			}
		}

		public void Stop(TargetViewModel item)
		{
			lock(_pending)
			{
				_pending.Remove(item);
			}
		}
	}
}
