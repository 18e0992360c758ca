/*
 * Gives each named colour a fixed integer tag, grouped by hundreds: 0 to 4 are generic, the 100s
 * greytones, the 200s signal colours, the 600s timeline suit colours, the 700s actor profiles and
 * 800 capture space. Every member is numbered explicitly, so its value does not depend on its
 * position, and a new member needs an unused number. The text before the slash in each
 * InspectorName groups the entries in the Inspector's enum menu.
 */
using UnityEngine;


namespace Studio2.Scripts.UI.ColorManagement
{
	public enum StudioColorTags
	{
		/// <summary>
		/// As value 0, ColorNotFound is also default(StudioColorTags), so an unassigned field of
		/// this type reads as ColorNotFound.
		/// </summary>
		[InspectorName("Generic/Color Not Found")]
		ColorNotFound = 0,
		[InspectorName("Generic/Transparent")]
		Transparent = 1,
		[InspectorName("Generic/Pure White")]
		PureWhite = 2,
		[InspectorName("Generic/Pure Black")]
		PureBlack = 3,
		[InspectorName("Generic/Pure Black Semi-transparent")]
		PureBlackSemiTransparent = 4,
		[InspectorName("Greytone/Dark-900")]
		MainDark900 = 100,
		[InspectorName("Greytone/Dark-900 Semi-transparent")]
		MainDark900SemiTransparent = 101,
		[InspectorName("Greytone/Grey-800")]
		MainGrey800 = 102,
		[InspectorName("Greytone/Grey-800 Semi-transparent")]
		MainGrey800SemiTransparent = 103,
		[InspectorName("Greytone/Grey-700")]
		MainGrey700 = 104,
		/// <summary>
		/// The semi-transparent greys take 109 to 114 in an order unrelated to shade: Grey-600 is
		/// 109, Grey-700 is 110, Bright-100 is 111, Grey-200 is 112, Grey-500 is 113, and
		/// Bright-100 Extra-transparent is 114. The number therefore cannot be derived from the
		/// base tone.
		/// </summary>
		[InspectorName("Greytone/Grey-700 Semi-transparent")]
		MainGrey700SemiTransparent = 110,
		[InspectorName("Greytone/Grey-600")]
		MainGrey600 = 105,
		[InspectorName("Greytone/Grey-600 Semi-transparent")]
		MainGrey600SemiTransparent = 109,
		[InspectorName("Greytone/Grey-500")]
		MainGrey500 = 106,
		[InspectorName("Greytone/Grey-500 Semi-transparent")]
		MainGrey500SemiTransparent = 113,
		[InspectorName("Greytone/Grey-200")]
		MainGrey200 = 107,
		[InspectorName("Greytone/Grey-200 Semi-transparent")]
		MainGrey200SemiTransparent = 112,
		[InspectorName("Greytone/Bright-100")]
		MainBright100 = 108,
		[InspectorName("Greytone/Bright-100 Semi-transparent")]
		MainBright100SemiTransparent = 111,
		[InspectorName("Greytone/Bright-100 Extra-transparent")]
		MainBright100ExtraTransparent = 114,
		[InspectorName("Signal/Blue-500")]
		SignalBlue500 = 200,
		[InspectorName("Signal/Blue-300")]
		SignalBlue300 = 201,
		/// <summary>
		/// Numbers in the signal group also follow no per-hue pattern: the Disabled variants are
		/// 208 to 211, purple is 212 to 214, and the blue Related and Parent shades are 215 and
		/// 216.
		/// </summary>
		[InspectorName("Signal/Blue-500 Disabled")]
		SignalBlue500Disabled = 208,
		[InspectorName("Signal/Blue-800 Related")]
		SignalBlue800Related = 215,
		[InspectorName("Signal/Blue-900 Parent")]
		SignalBlue900Parent = 216,
		[InspectorName("Signal/Green-500")]
		SignalGreen500 = 202,
		[InspectorName("Signal/Green-300")]
		SignalGreen300 = 203,
		[InspectorName("Signal/Green-500 Disabled")]
		SignalGreen500Disabled = 209,
		[InspectorName("Signal/Red-500")]
		SignalRed500 = 204,
		[InspectorName("Signal/Red-300")]
		SignalRed300 = 205,
		[InspectorName("Signal/Red-500 Disabled")]
		SignalRed500Disabled = 210,
		[InspectorName("Signal/Yellow-500")]
		SignalYellow500 = 206,
		[InspectorName("Signal/Yellow-300")]
		SignalYellow300 = 207,
		[InspectorName("Signal/Yellow-500 Disabled")]
		SignalYellow500Disabled = 211,
		[InspectorName("Signal/Purple-500")]
		SignalPurple500 = 212,
		[InspectorName("Signal/Purple-300")]
		SignalPurple300 = 213,
		[InspectorName("Signal/Purple-500 Disabled")]
		SignalPurple500Disabled = 214,
		/// <summary>
		/// These four members are aliases with no InspectorName: SuccessSurface2 equals
		/// SignalGreen300 (203) and ErrorSurface4 equals SignalRed500 (204). Converting such a
		/// value to a name may return either of the two names.
		/// </summary>
		SuccessSurface2 = SignalGreen300,
		SuccessSurface4 = SignalGreen500,
		ErrorSurface2 = SignalRed300,
		ErrorSurface4 = SignalRed500,
		[InspectorName("Timeline/Suit")]
		Suit = 600,
		[InspectorName("Timeline/Suit Foot Lock Background")]
		SuitFootlockbg = 601,
		[InspectorName("Timeline/Suit Foot Lock L")]
		FootLockL = 602,
		[InspectorName("Timeline/Suit Foot Lock R")]
		FootLockR = 603,
		[InspectorName("Timeline/Suit Glove L")]
		GloveL = 604,
		[InspectorName("Timeline/Suit Glove R")]
		GloveR = 605,
		[InspectorName("Timeline/Suit Face Capture")]
		FaceCapture = 606,
		/// <summary>
		/// The sixteen actor profiles are contiguous, so profile n is 700 + (n - 1); for example,
		/// ActorProfile16 is 715.
		/// </summary>
		[InspectorName("Actor Profile/Actor Profile 01")]
		ActorProfile01 = 700,
		[InspectorName("Actor Profile/Actor Profile 02")]
		ActorProfile02 = 701,
		[InspectorName("Actor Profile/Actor Profile 03")]
		ActorProfile03 = 702,
		[InspectorName("Actor Profile/Actor Profile 04")]
		ActorProfile04 = 703,
		[InspectorName("Actor Profile/Actor Profile 05")]
		ActorProfile05 = 704,
		[InspectorName("Actor Profile/Actor Profile 06")]
		ActorProfile06 = 705,
		[InspectorName("Actor Profile/Actor Profile 07")]
		ActorProfile07 = 706,
		[InspectorName("Actor Profile/Actor Profile 08")]
		ActorProfile08 = 707,
		[InspectorName("Actor Profile/Actor Profile 09")]
		ActorProfile09 = 708,
		[InspectorName("Actor Profile/Actor Profile 10")]
		ActorProfile10 = 709,
		[InspectorName("Actor Profile/Actor Profile 11")]
		ActorProfile11 = 710,
		[InspectorName("Actor Profile/Actor Profile 12")]
		ActorProfile12 = 711,
		[InspectorName("Actor Profile/Actor Profile 13")]
		ActorProfile13 = 712,
		[InspectorName("Actor Profile/Actor Profile 14")]
		ActorProfile14 = 713,
		[InspectorName("Actor Profile/Actor Profile 15")]
		ActorProfile15 = 714,
		[InspectorName("Actor Profile/Actor Profile 16")]
		ActorProfile16 = 715,
		/// <summary>
		/// CoilCaptureSpaceConnected is the only entry in the 800 group.
		/// </summary>
		[InspectorName("Coil Capture Space/Connected")]
		CoilCaptureSpaceConnected = 800,
	}
}
