public enum MenuViewType
{
	PageView,
	DialogWindow
}
