namespace LiteDBDriver
{
    /// <summary>
    /// Итератор ответов
    /// </summary>
    public interface IAnswerIterator
    {
        /// <summary>
        /// Функция получения ответа
        /// </summary>
        /// <returns> Текст ответа </returns>
        string GetAnswer();
        /// <summary>
        /// Функция проверки является ли ответ правильным
        /// </summary>
        /// <returns> Статус проверки </returns>
        bool IsCorrectAnswer();
        /// <summary>
        /// Функция перехода на следующий ответ
        /// </summary>
        /// <returns> Статус наличия еще ответов в коллекции </returns>
        bool GetNext();
    }
}
