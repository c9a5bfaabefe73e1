/*
 * Exposes two maps keyed by request Uri, one to a SpecialResponse and one to IFileData.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.TouchApp.Viewer
{
	public interface IRequestResponseFileMapping
	{
		IDictionary<Uri, SpecialResponse> RequestResponseMap { get; }

		IDictionary<Uri, IFileData> ResponseFileMap { get; }
	}
}
