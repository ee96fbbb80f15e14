namespace BelriNor.ViewModel.Pages
{
	/// <summary>
	/// ページViewModelのInterfaceです。
	/// </summary>
	public interface IPageVm
	{
		/// <summary>
		/// ページを開いた時の処理を記述します。
		/// </summary>
		void EnterPage();
		/// <summary>
		/// ページを閉じる時の処理を記述します。
		/// <returns>true：閉じる、false：閉じない</returns>
		/// </summary>
		bool ExitPage();
	}
}
