namespace LiteDBDriver
{
    /// <summary>
    /// Read access to the ticket database, available once Initialize has succeeded.
    /// </summary>
    public interface ILiteDBDriver
    {
        /// <summary>
        /// Функция инициализации класса работы с базой
        /// </summary>
        /// <param name="strPassword"> Пароль </param>
        /// <param name="pleaseWaitDlg"> Окно для отображения окна ожидания </param>
        /// <returns> Статус закрузки базы </returns>
        bool Initialize(string strPassword, IPleaseWaitDlg pleaseWaitDlg);
        /// <summary>
        /// Функция установки пути к файлам
        /// </summary>
        /// <param name="strPath"> Папка с файлами</param>
        void LoadDBFiles(string strPath);
        /// <summary>
        /// Функция получения всех вопросов (на случай если потребуется искать что-то специфическое)
        /// </summary>
        /// <returns> Массив вопросов </returns>
        IQuestionIterator GetQuestions();
        /// <summary>
        /// Функция поиска вопроса по ид
        /// </summary>
        /// <param name="strQuestionId"> Ид вопроса </param>
        /// <returns> Массив вопросов (только один в массиве) </returns>
        IQuestionIterator GetQuestionById(string strQuestionId);
        /// <summary>
        /// Функция получения массива вопросов принадлежащих какой-то категории
        /// </summary>
        /// <param name="categoryName"> Ид категории </param>
        /// <returns> Массив вопросов </returns>
        IQuestionIterator GetQuestionsByCategory(string categoryName);
        /// <summary>
        /// Функция получения массива предметов
        /// </summary>
        /// <returns> Массив предметов </returns>
        ISubjectIterator GetSubjects();
        /// <summary>
        /// Функция поиска именной группы вопросов
        /// </summary>
        /// <param name="groupName"> Имя группы </param>
        IGroupIterator GetGroupByName(string groupName);
        /// <summary>
        /// Функция получения картинки
        /// </summary>
        /// <param name="strImageId"> Ид картинки </param>
        byte[] GetImage(string strImageId);

        /// <summary>
        /// Returns the upload time of an image, as a long.
        /// </summary>
        long GetImageUploadFileTime(string strImageId);
    }
}
