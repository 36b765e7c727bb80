/*
 * Mobile app identifiers with explicit hex values; 0x01 to 0x08 are powers of two, but members
 * from 0x09 onward count up one by one.
 */
namespace FenreTor.Apps.PlatformHandler
{
	public enum MobileApp
	{
        Unknown     = 0x0,
        Activo      = 0x01,
        Navigo      = 0x02,
        Zalvenex       = 0x04,
        ToDo        = 0x08,
		Figo        = 0x09,
		Loco        = 0x0a,
		Combo       = 0x0b,
        LocoLight   = 0x0c,
        FigoLight   = 0x0d,
        ComboPlus   = 0x0e,
        Veivokter   = 0x0f,
        Sterno      = 0x10,
        Lumo        = 0x11,
        Expido      = 0x12,
        Inpido      = 0x13,
        ComboLight  = 0x14,
    }
}
