#nullable enable

namespace AltaLia.EReceipt.Classes
{
	/// <summary>
	/// Ограничения для товытрового чека при регистрации превышении которых не допустимо регистрировать документ
	/// </summary>
	public class ConstantVariables
	{
		/// <summary>
		/// Offline limits beyond which a document may not be registered: 36 hours per session, 168
		/// per month, 2000 documents.
		/// </summary>
		public const int MaxDurationOfflinesSessionAtOnceInHours = 36;
		public const int MaxDurationOfflinesSessionByMonthInHours = 168;
		public const int MaxOfflineDocumentCount = 2000;
	}
}
