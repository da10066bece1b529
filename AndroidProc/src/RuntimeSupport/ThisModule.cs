namespace RuntimeSupport
{
	/// <summary>
	/// Names this module for Module1.GetThisModuleHandle.
	/// </summary>
	internal class ThisModule
	{
	}
}
