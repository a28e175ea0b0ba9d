namespace Common
{
	/// <summary>
	/// Resolves a context parameter of a text (written "%name%" in the text).
	/// A resolver that knows the name sets theValue and theResult = true; a resolver that finds theResult
	/// already true leaves the value alone, so that several resolvers can be chained with "+".
	/// </summary>
	public delegate void ContextKeyResolver(string theName, ref string theValue, ref bool theResult);
}
