internal interface IStringResolver
{
	ReportOptions Resolve(string name, string value);
}
