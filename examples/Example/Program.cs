using System;
using LiteDBDriver;

namespace Example
{
	/// <summary>
	/// Does the host program's part: opens a folder of exam databases and prints what the library reads.
	/// Usage: Example.exe "folder/*.db" password [category [group]]
	/// </summary>
	class Program
	{
		/// <summary>
		/// Writes to the console in place of a window, so that Initialize has an IPleaseWaitDlg to
		/// show and hide.
		/// </summary>
		class ConsoleWaitDlg : IPleaseWaitDlg
		{
			public void Show()
			{
				Console.WriteLine("Please wait: updating the database...");
			}

			public void Hide()
			{
				Console.WriteLine("Update finished.");
			}
		}

		static void Main(string[] args)
		{
			// With fewer than two arguments the pattern or the password is missing, so only the
			// usage line is printed.
			if(args.Length < 2)
			{
				Console.WriteLine("Usage: Example.exe \"<folder>/*.db\" <password> [<category> [<group>]]");
				return;
			}

			ILiteDBDriver driver = new LiteDBDriverImp();
			driver.LoadDBFiles(args[0]);
			Console.WriteLine(driver.Initialize(args[1], new ConsoleWaitDlg()));

			Console.WriteLine("Subjects:");
			var subjects = driver.GetSubjects();
			while(subjects.GetNext())
			{
				Console.WriteLine("  {0} {1}", subjects.GetSubjectId(), subjects.GetSubject());
			}

			// A third argument narrows the questions to one category; without it every category is
			// printed in turn.
			var category = args.Length > 2 ? args[2] : null;
			Console.WriteLine(category != null ? "Questions of " + category + ":" : "Questions:");
			PrintQuestions(driver, category != null ? driver.GetQuestionsByCategory(category) : driver.GetQuestions(), "  ");

			if(args.Length > 3)
			{
				Console.WriteLine("Group " + args[3] + ":");
				PrintGroups(driver, driver.GetGroupByName(args[3]), "  ");
			}
		}

		static void PrintQuestions(ILiteDBDriver driver, IQuestionIterator questions, string indent)
		{
			while(questions.GetNext())
			{
				Console.WriteLine("{0}{1} card {2} no. {3} subject {4}: {5}", indent, questions.GetQuestionId(), questions.GetCardNum(),
					questions.GetOrdinalNum(), questions.GetQuestionSubjectId(), questions.GetQuestion());
				var answers = questions.GetAnswerIterator();
				while(answers.GetNext())
				{
					Console.WriteLine("{0}  {1} {2}", indent, answers.IsCorrectAnswer() ? "*" : "-", answers.GetAnswer());
				}
				var imageId = questions.GetImageId();
				if(!string.IsNullOrEmpty(imageId))
				{
					// GetImage can give null for a file it cannot find, and ?.Length then prints
					// an empty size. The upload time comes back as a Windows file time and is
					// turned into local time.
					Console.WriteLine("{0}  image {1}: {2} bytes, uploaded {3}", indent, imageId, driver.GetImage(imageId)?.Length,
						DateTime.FromFileTime(driver.GetImageUploadFileTime(imageId)));
				}
			}
		}

		static void PrintGroups(ILiteDBDriver driver, IGroupIterator groups, string indent)
		{
			while(groups.GetNext())
			{
				Console.WriteLine(indent + groups.GetGroup());
				// A leaf group holds questions and any other group holds child groups, so the
				// recursion stops at leaves; the indent grows by two spaces at each level.
				if(groups.IsLeafGroup())
					PrintQuestions(driver, groups.GetQuestions(), indent + "  ");
				else
					PrintGroups(driver, groups.GetChildGroups(), indent + "  ");
			}
		}
	}
}
