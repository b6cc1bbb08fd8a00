/*
 * Flag set of property label types and an enum of label kinds.
 */
using System;

namespace ZALRELIN.Device
{
	[Flags]
	public enum PropertyLabelType
	{
		None = 0,
		Custom = 1,
		Number = 2,
		Email = 4,
		Im = 8,
		Address = 0x20,
		Organization = 0x40,
		SipAddress = 128,
		WebSites = 0x100,
		IMProviders = 0x200,
		Dates = 0x400,
		/// <summary>
		/// 0xFFF covers bits 0x1 through 0x800, including 0x10 and 0x800, which have no named
		/// member.
		/// </summary>
		All = 0xFFF
	}

    public enum PropertyLabelKind
    {
        None = 0,
        Preset = 1,
        User = 2,
        All = 3
    }

}
