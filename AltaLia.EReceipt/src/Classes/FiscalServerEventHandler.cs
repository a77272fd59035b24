#nullable enable
using System;

namespace AltaLia.EReceipt.Classes
{
	/// <summary>
	/// События, генерируемые сервером и получаемые фронтом.
	/// </summary>
	public class FiscalServerEventHandler
	{
		/// <summary>
		/// Both are optional; jobs invoke them with null-conditional calls, so unset handlers are
		/// skipped.
		/// </summary>
		public Action? OnBlock { get; set; }
		public Action? OnUnblock { get; set; }
	}
}
