/*
 * Declares a small mutable holder pairing an arbitrary value with a flag that records whether that
 * value has changed.
 */
using System;
using System.IO;
using System.Net;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.Json.Serialization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;

using ESC = System.Net.WebUtility;
using PageWriter = System.Func<System.IO.Stream, System.String, Microsoft.AspNetCore.Http.IResponseCookies, System.Threading.Tasks.Task>;

namespace QEService {
	public class BackupData{
		/// <summary>
		/// Typed as Object, so any value or null fits, and value types are boxed.
		/// </summary>
		public Object Value;
		/// <summary>
		/// Starts false, and assigning Value does not update it.
		/// </summary>
		public bool IsChanged;
	};
}
