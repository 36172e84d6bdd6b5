/*
 * Holds one BIFF record as its code plus raw bytes, kept unparsed.
 */
using System;

namespace C1.WPF.Excel
{
	class OpaqueRecord
	{
		public readonly BiffCode Code;
		public readonly byte[] Buffer;
		/// <summary>
		/// False only for records copied from a BiffReader.
		/// </summary>
		public readonly bool Internal;

		internal OpaqueRecord(BiffCode code, byte[] buffer)
		{
			this.Internal = true;
			this.Code = code;
			this.Buffer = buffer;
		}
		public OpaqueRecord(BiffReader br)
		{
			this.Internal = false;
			this.Code = br.Code;
			this.Buffer = br.CopyBuffer();
		}
	}
}
