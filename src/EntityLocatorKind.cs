/// <summary>
/// How a licence is named: the trial (All, also called Default) or a licence name and key (Pair, also called Qualified).
/// </summary>
internal enum EntityLocatorKind
{
	All = 0,
	Pair = 1,
	Default = All,
	Qualified = Pair
}
