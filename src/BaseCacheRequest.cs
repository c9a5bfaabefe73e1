/*
 * Base for HTTP requests that go through the platform HTTP cache and hand the result to a
 * subclass. MakeRequest builds each HttpWebRequest with a user agent, a cache policy and
 * gzip/deflate decompression. GetResponseSync or GetResponseAsync sends it and wraps the reply in
 * a CacheResponse. HandleResponseSync, written by the subclass, consumes that result, and the
 * async path runs it on the thread pool. A 304 or 4xx reply is passed on as a response, while
 * other failures yield a null response, so handlers must accept null.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Cache;
using System.Web;

using GaldaLin.TouchApp.Viewer.Utils;
using static GaldaLin.TouchApp.Viewer.Utils.ANExtensions;

namespace GaldaLin.TouchApp.Viewer
{
	public abstract class BaseCacheRequest
	{
		const string TAG = nameof (BaseCacheRequest);

		/// <summary>
		/// Passed to RetryOnFault on the async path; the sync path tries only once.
		/// </summary>
		const int MAX_RETRIES = 3;

		Uri _requestUri;

		public virtual string UserAgent { get; set; }

		/// <summary>
		/// Revalidate checks with the server before a cached copy is used. It applies to every
		/// request whose own CachePolicy is null.
		/// </summary>
		public static HttpRequestCachePolicy DefaultCachePolicy { get; set; } = new HttpRequestCachePolicy(HttpRequestCacheLevel.Revalidate);

		public virtual HttpRequestCachePolicy CachePolicy { get; set; }

		/// <summary>
		/// Gets or protected sets the request URI of the request.
		/// </summary>
		/// <value>The request URI.</value>
		public virtual Uri RequestUri { get => _requestUri; protected set
			{
				if (value == null)
				{
					throw new ArgumentNullException(nameof(RequestUri));
				}

				// Relative URIs are refused because WebRequest.CreateHttp needs an absolute one.
				if (!value.IsAbsoluteUri)
				{
					throw new ArgumentOutOfRangeException (nameof (RequestUri), value, "Request Uri must be an absolute Uri");
				}
					
				_requestUri = value;
			}
		}

		protected BaseCacheRequest(Uri requestUri)
		{
			RequestUri = requestUri;
		}

		/// <summary>
		/// The string is parsed as absolute, so a relative or malformed string throws before the
		/// setter's checks run.
		/// </summary>
		protected BaseCacheRequest (string requestUriString) : this (new Uri (requestUriString, UriKind.Absolute))
		{
			
		}

		public virtual void DoRequestSync ()
		{
			CacheResponse response = GetResponseSync ();
			HandleResponseSync (response);
		}

		public virtual Task DoRequestAsync ()
		{
			return DoRequestAsync (CancellationToken.None);
		}

		public virtual async Task DoRequestAsync (CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested ();

			CacheResponse response = await GetResponseAsync (cancellationToken).ConfigureAwait (false);

			await HandleResponseAsync (response, cancellationToken).ConfigureAwait (false);
		}

		protected virtual CacheResponse GetResponseSync () 
		{
			HttpWebRequest request = MakeRequest ();
			try
			{
				var response = request.GetResponse () as HttpWebResponse;
				return new CacheResponse (request.RequestUri, response);
			}
			catch (WebException ex)
			{
				var response = ex.Response as HttpWebResponse;
				if (response != null)
				{
					var sc = (int)response.StatusCode;
					// Either Not changed or a client error (such as requesting a protected resource)
					if (response.StatusCode == HttpStatusCode.NotModified || (sc > 399 && sc < 500))
					{
						return new CacheResponse (request.RequestUri, response);
					}
				}
				
				ex.Response?.Dispose ();
				return null;
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected virtual async Task<CacheResponse> GetResponseAsync (System.Threading.CancellationToken cancellationToken) 
		{
			try
			{
				// Each attempt checks the token, then builds a fresh request, since an
				// HttpWebRequest can be sent only once.
				var response = await TaskUtil.RetryOnFault (() =>
				{
					cancellationToken.ThrowIfCancellationRequested ();

					return MakeRequest ().GetResponseAsync ();
				}, MAX_RETRIES, e =>
					{
						var wex = e as WebException;
						if (wex == null) return Task.FromResult (true);
						var wresp = wex.Response as HttpWebResponse;
						if (wresp == null) return Task.FromResult (true);
						var sc = (int)wresp.StatusCode;
						// Either Not changed or a client error (such as requesting a protected resource)
						if (wresp.StatusCode == HttpStatusCode.NotModified || (sc > 399 && sc < 500))
						{
							return Task.FromResult (false);
						}
						wresp.Dispose ();
						return Task.FromResult (true);
					}) as HttpWebResponse;

				return new CacheResponse (RequestUri, response);
			}

			catch (WebException wex)
			{
				var response = wex.Response as HttpWebResponse;
				if (response != null)
				{
					var sc = (int)response.StatusCode;
					// Either Not changed or a client error (such as requesting a protected resource)
					if (response.StatusCode == HttpStatusCode.NotModified || (sc > 399 && sc < 500))
					{
						return new CacheResponse (RequestUri, response);
					}
				}
				wex.Response?.Dispose ();
				return null;
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception)
			{
				throw;
			}
		}

		protected virtual HttpWebRequest MakeRequest ()
		{
			var request = WebRequest.CreateHttp (RequestUri);

			// A per-request UserAgent overrides the platform default from AppCore.
			if (!string.IsNullOrWhiteSpace (UserAgent))
			{
				request.UserAgent = UserAgent;
			}
			else if (!string.IsNullOrWhiteSpace (AppCore.DefaultUserAgent))
			{
				request.UserAgent = AppCore.DefaultUserAgent;
			}

			// The request's own policy wins over the static default. If both are null, the request
			// keeps its framework default.
			if (CachePolicy != null || DefaultCachePolicy != null)
			{
				request.CachePolicy = CachePolicy ?? DefaultCachePolicy;
			}

			request.AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;

			return request;
		}

		public abstract void HandleResponseSync (CacheResponse response);

		public virtual Task HandleResponseAsync (CacheResponse response, CancellationToken cancellationToken)
		{
			if (cancellationToken.IsCancellationRequested)
			{
				return TaskUtil.FromCanceled (cancellationToken);
			}

			// The sync handler runs on the thread pool; the token can stop it only before it
			// starts.
			return Task.Run (() =>
			{
				cancellationToken.ThrowIfCancellationRequested ();

				HandleResponseSync (response);
			}, cancellationToken);
		}
	}
}
