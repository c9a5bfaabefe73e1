/*
 * Pairs a request URI with a SpecialResponseType; RedirectResponse is the only shown way to set
 * ResponseUri, so other instances keep it null.
 */
using System;

namespace GaldaLin.TouchApp.Viewer
{
	public class SpecialResponse
	{
		public SpecialResponse(Uri requestUri, SpecialResponseType type)
		{
			RequestUri = requestUri;
			Type = type;
		}

		public Uri RequestUri { get; }

		public Uri ResponseUri { get; private set; }

		public SpecialResponseType Type { get; }

		public static SpecialResponse RedirectResponse(Uri request, Uri response)
		{
			return new SpecialResponse(request, SpecialResponseType.Redirect) { ResponseUri = response };
		}
	}
}
