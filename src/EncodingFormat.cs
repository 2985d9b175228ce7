internal enum EncodingFormat
{
	Hex,
	Base32
}
