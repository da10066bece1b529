internal partial class AndroidProcLog
{
	/// <summary>
	/// A native string pointer shared by derived classes.
	/// </summary>
	protected unsafe static sbyte* s_name;
}
