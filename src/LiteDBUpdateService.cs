/*
 * Migrates a main LiteDB database from an incremental one on a background task while a wait dialog
 * is shown. Update compares versions. When migration is needed, it resets an event and starts a
 * task that runs backup and then migration through DoUpdateAction. A continuation sets the event
 * again and hides the dialog on the captured dispatcher. Calling WaitUpdating after Update blocks
 * until that happens, which makes the migration synchronous for the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using NLog;
using Forward.NetExam;
using LiteDB;

namespace LiteDBDriver
{
	public class LiteDBUpdateService
	{
		/// <summary>
		/// Succeed is true only while the flag is set and no exception has been recorded. Exception
		/// returns null, the single exception, or an AggregateException of all of them.
		/// </summary>
		private class DbUpdateState
		{
			private bool _succeed;
			private readonly List<Exception> _exceptions = new List<Exception>();

			public Exception Exception
			{
				get
				{
					switch(_exceptions.Count)
					{
						case 0:
							return null;
						case 1:
							return _exceptions[0];
					}

					return new AggregateException(_exceptions);
				}
			}

			public bool Succeed
			{
				get { return _succeed && (_exceptions.Count == 0); }
				set { _succeed = value; }
			}

			internal void AddException(Exception ex)
			{
				_exceptions.Add(ex);
			}
		}

		private readonly IMigrationLiteDBService _liteDbMigration;

		private const string BackupsFolderName = "Backups";
		private string IncrementalDbPath { get; set; }

		/// <summary>
		/// Signalled while idle and reset only for a running update, so WaitUpdating returns at
		/// once when no update was started.
		/// </summary>
		private readonly ManualResetEvent _mre = new ManualResetEvent(true);

		public bool IsUpdating
		{
			get { return !_mre.WaitOne(0); }
		}

		private readonly Logger _logger = LogManager.GetCurrentClassLogger();

		public LiteDBUpdateService(string connectionSourceDb, string connectionIncrementalDb)
		{
			var connection = new ConnectionString(connectionIncrementalDb);
			// Only the incremental file name is kept, so the file can be deleted after migration.
			IncrementalDbPath = connection.Filename;

			_liteDbMigration = new MigrationLiteDBService(connectionSourceDb, connectionIncrementalDb);
		}

		public void Update(IPleaseWaitDlg pleaseWaitDlg)
		{
			_logger.Info("liteDbUpdateService.Update()");
			_mre.Set();

			if(IsUpdating)
			{
				_logger.Info("liteDbUpdateService.Update() IsUpdating");
				return;
			}

			var pendingState = CheckIfUpdateIsRequired();
			if(pendingState == DbUpdatePendingState.DbVersionNotSupported || pendingState == DbUpdatePendingState.NoMigrationNeeded)
			{
				_logger.Info($"CheckIfUpdateIsRequired return {pendingState}");
				return;
			}

			pleaseWaitDlg.Show();

			_mre.Reset();

			var updateTask = new Task<DbUpdateState>(() =>
			{
				var state = new DbUpdateState {Succeed = true};

				DoUpdateAction(state, x => BackupExistingDB());

				DoUpdateAction(state, x => MigrationUpgradeAction());

				return state;
			});

			// Captured on the calling thread before the task starts, so the continuation, which
			// runs on a pool thread, can hide the dialog on that thread.
			var dispatcher = Dispatcher.CurrentDispatcher;

			updateTask.ContinueWith(x =>
			{
				if(x.Result != null)
					AfterUpdateFinished(x.Result.Succeed);
				_mre.Set();

				dispatcher.Invoke(new Action(delegate
				{
					pleaseWaitDlg.Hide();
				}));

				return x.Result;
			});

			if(updateTask != null)
			{
				_logger.Info("RunUpdateTask");
				updateTask.Start();
			}

			_logger.Info("liteDbUpdateService.Update() ended");
		}

		public void WaitUpdating()
		{
			_mre.WaitOne();
		}

		private enum DbUpdatePendingState
		{
			NoMigrationNeeded,
			DbVersionNotSupported,
			MustBeMigrated
		}

		/// <summary>
		/// Skips the step once the state has failed, so an exception in backup keeps migration from
		/// running. Exceptions are recorded rather than propagated.
		/// </summary>
		private static void DoUpdateAction(DbUpdateState state, Action<DbUpdateState> action)
		{
			if(state.Succeed)
			{
				try
				{
					action(state);
				}
				catch(Exception ex)
				{
					state.AddException(ex);
				}
			}
		}

		private void BackupExistingDB()
		{
			// Пока ничего не делаем
		}

		private DbUpdatePendingState CheckIfUpdateIsRequired()
		{
			_logger.Info("DbUpdatePendingState CheckIfUpdateIsRequired");

			if(!_liteDbMigration.HasIncrementalDB)
				return DbUpdatePendingState.NoMigrationNeeded;

			var currentVer = _liteDbMigration.CurrentDbVersion;
			var availableVer = _liteDbMigration.LastAvailableVersion;

			// For example, current 3 and available 5 gives MustBeMigrated, 5 and 5 gives
			// NoMigrationNeeded, and 6 and 5 gives DbVersionNotSupported.
			if(currentVer > availableVer)
			{
				return DbUpdatePendingState.DbVersionNotSupported;
			}

			if(currentVer == availableVer)
			{
				return DbUpdatePendingState.NoMigrationNeeded;
			}

			return DbUpdatePendingState.MustBeMigrated;
		}

		private void MigrationUpgradeAction()
		{
			_logger.Info("MigrationUpgradeAction");
			// Errors are logged here and not rethrown. Close runs even if Migrate throws, but that
			// exception skips the deletion, so the incremental file is kept.
			try
			{
				try
				{
					_liteDbMigration.Migrate();
				}
				finally
				{
					_liteDbMigration.Close();
				}

				// Path.Combine returns IncrementalDbPath unchanged when it is already absolute.
				var path = Path.Combine(Directory.GetCurrentDirectory(), IncrementalDbPath);
				if(File.Exists(path))
				{
					File.Delete(path);
				}
			}
			catch(Exception ex)
			{
				_logger.Error(ex);
			}
		}

		private static void AfterUpdateFinished(bool updateSucceed)
		{
			if(!updateSucceed)
			{
			}
		}

		private static void ShowSuccessNotification(string backupFilePath)
		{
		}
	}
}
