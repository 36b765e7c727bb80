namespace ZalvenexWin.Droid
{
	/// <summary>
	/// Tab positions of the assignments pager, as NewAssignmentsActivity.SetActiveTab takes them.
	/// </summary>
	public static class TabPosition
	{
		public const int Assignment = 0;
	}
}
