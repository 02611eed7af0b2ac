namespace LiteDBDriver
{
	/// <summary>
	/// Интерфейс управления окном ожидания
	/// </summary>
	public interface IPleaseWaitDlg
	{
		/// <summary>
		/// Функция скрытия окна ожидания
		/// </summary>
		void Hide();
		/// <summary>
		/// Функция отображения окна ожидания
		/// </summary>
		void Show();
	}
}
