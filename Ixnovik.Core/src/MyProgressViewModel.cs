/*
 * Builds the data behind a user's progress screen. On creation, MyProgressViewModel reads the
 * account's achievements flag, turns the current goal stats into goal cells and builds three stat
 * cells. Only when achievements are enabled does it also load unlocked achievements from the
 * database and total their points. The flag is set first because both the champion lookup in the
 * stats setup and the achievement loading read it. The cell classes only hold values;
 * GoalProgressCellViewModel formats its percentages, streak and deadline text from localized
 * strings in its constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cirrious.MvvmCross.ViewModels;
using Ixnovik.Core.DataModel;
using Ixnovik.Core.Shared;

namespace Ixnovik.Core
{
	public class MyProgressViewModel : BaseViewModel
	{
		// User data
		private List<GoalProgressCellViewModel> _goalProgressEntries;
		private List<UserStatCellViewModel> _userStatsEntries;

		// Achievements
		private bool _achievementsEnabled = false;
		private int _achievementsTotalPoints = 0;
		private List<UnlockedAchievementCellViewModel> _unlockedAchievements;

		// Goal Progress View Model
		public List<GoalProgressCellViewModel> GoalProgressEntries
		{
			get { return _goalProgressEntries; }
			set { 
				_goalProgressEntries = value;
				RaisePropertyChanged(() => GoalProgressEntries);
			}
		}

		public List<UserStatCellViewModel> UserStatsEntries
		{
			get { return _userStatsEntries; }
			set { 
				_userStatsEntries = value;
				RaisePropertyChanged(() => UserStatsEntries);
			}
		}

		// Achievement Entries
		public bool AchievementsEnabled {
			get { return _achievementsEnabled; }
			set { 
				_achievementsEnabled = value;
				RaisePropertyChanged(() => AchievementsEnabled);
			}
		}

		/// <summary>
		/// Read-only display text: a total of 120 gives "120 pts", and the setter throws. OnCreate
		/// writes the backing field directly and raises no change notification, so anything reading
		/// this earlier sees "0 pts".
		/// </summary>
		public string AchievementsTotalPoints {
			get { return string.Format("{0} pts", _achievementsTotalPoints); }
			set { throw new NotSupportedException(); }
		}

		public List<UnlockedAchievementCellViewModel> UnlockedAchievements {
			get { return _unlockedAchievements; }
			set { 
				_unlockedAchievements = value;
				RaisePropertyChanged(() => UnlockedAchievements);
			}
		}

		public override void OnCreate()
		{
			base.OnCreate ();

			// Must run before SetupUserStatsEntries, which reads AchievementsEnabled to decide
			// whether champion data is fetched.
			AchievementsEnabled = IxnovikInfo.GetAccount().AchievementsEnabled;
			GoalProgressEntries = GoalAttributionStats.GetCurrent(GetUser).
				Select(s => new GoalProgressCellViewModel(s) { TextSource = TextSource }).
				ToList();
			
			UserStatsEntries = SetupUserStatsEntries ();

			if (AchievementsEnabled)
			{
				using (var conn = IxnovikDatabase.GetConnection())
				{
					// Query rows map onto UnlockedAchievementCellViewModel properties, with the
					// user's LocalId as the query parameter. ToList materializes the rows before
					// the connection is disposed.
					UnlockedAchievements = conn.Query<UnlockedAchievementCellViewModel>(UnlockedAchievement.UnlockedAchievementsListQuery, GetUser.LocalId).ToList();
				}
				_achievementsTotalPoints = UnlockedAchievement.TotalUnlockedPoints(GetUser);
			}
		}


		private List<UserStatCellViewModel> SetupUserStatsEntries()
		{
			var user = GetUser;
			var userStats = UserStats.GetForUser (user);

			// Without achievements, NoChampions is used so the IsChampion comparisons below still
			// have an object to compare against.
			var championsStats = StatsChampions.NoChampions;
			if (AchievementsEnabled) 
			{
				championsStats = StatsChampions.GetForAccount (IxnovikInfo.GetAccount ());
			}

			// Each value adds the stored UserStats figure to a count computed from local records.
			// For example, 10 stored visits plus 3 done appointments shows "13". Visit time adds
			// only whole hours of appointment duration because of the int cast, so 2.9 hours adds
			// 2. The company count also receives the stats' ModificationTimestamp.
			var items = new List<UserStatCellViewModel> {
				new UserStatCellViewModel { 
					Name = Localization.LocalizeText ("user_stats_visits_count"), 
					Value = (userStats.VisitsCount+Appointment.DoneAppointmentsCount(user)).ToString(), 
					Icon = "ic_stats_visits_count",
					IsChampion = (championsStats.LocalVisitsCountChampionId == user.LocalId),
					TextSource = TextSource },
				new UserStatCellViewModel { 
					Name = Localization.LocalizeText ("user_stats_visit_time"), 
					Value = (userStats.VisitsDuration+(int)Appointment.TotalVisitsDuration(user).TotalHours).ToString(),
					Icon = "ic_stats_visits_duration",
					IsChampion = (championsStats.LocalVisitsDurationChampionId == user.LocalId),
					TextSource = TextSource },
				new UserStatCellViewModel { 
					Name = Localization.LocalizeText ("user_stats_created_companies"), 
					Value = (userStats.CreatedCompaniesCount+Company.CreatedByUserCount(user, userStats.ModificationTimestamp)).ToString(),
					Icon = "ic_stats_new_companies",
					IsChampion = (championsStats.LocalCreatedCompaniesCountChampionId == user.LocalId),
					TextSource = TextSource },
			};

			return items;
		}
	}

	public class GoalProgressCellViewModel
	{
		public string GoalName { get; set; }
		public string RemainingTimeMessage { get; set; }
		public int UserProgress { get; set; }
		public string UserProgressMessage { get; set; }
		public int GroupProgress { get; set; }
		public string GroupProgressMessage { get; set; }
		public string UserCompletionStreak { get; set; }

		public Cirrious.MvvmCross.Localization.IMvxLanguageBinder TextSource { get; set; }

		public GoalProgressCellViewModel (GoalAttributionStats stats)
		{
			GoalName = stats.GoalName;
			RemainingTimeMessage = FormatRemainingTime (stats.DueDate-System.DateTime.Today);
			UserProgress = stats.UserProgress;
			UserProgressMessage = String.Format ("{0}%", stats.UserProgress);
			GroupProgress = stats.GroupAverageProgress;
			GroupProgressMessage = String.Format ("{0}%", stats.GroupAverageProgress);
			// Only a streak of exactly one gets its own message; any other value, including zero,
			// is filled into the format string.
			if (stats.UserCompletionStreak == 1)
			{
				UserCompletionStreak = Localization.LocalizeText ("goal_completion_streak_once_message");
			}
			else
			{
				UserCompletionStreak = String.Format (Localization.LocalizeText ("goal_completion_streak_message"), stats.UserCompletionStreak);
			}
		}

		private string FormatRemainingTime (TimeSpan t)
		{
			// The cast truncates toward zero, so 1.5 days becomes 1. The result 1 selects the
			// message keyed as today and 2 the one keyed as tomorrow. Larger counts are formatted
			// into the days message, and 0 or less falls through to the closed message.
			int days = (int) t.TotalDays;
			if (days > 0)
			{
				if (days == 1)
				{
					return Localization.LocalizeText ("goal_deadline_today_message");
				}
				else if (days == 2)
				{
					return Localization.LocalizeText ("goal_deadline_tomorrow_message");
				}
				return String.Format (Localization.LocalizeText ("goal_deadline_days_message"), days);
			}
			return Localization.LocalizeText ("goal_deadline_closed_message");
		}
	}

	public class UserStatCellViewModel
	{
		public string Name { get; set; }
		public string Value { get; set; }
		public string Icon { get; set; }
		public bool IsChampion { get; set; }
		public Cirrious.MvvmCross.Localization.IMvxLanguageBinder TextSource { get; set; }
	}

	public class UnlockedAchievementCellViewModel
	{
		public string Badge { get; set; }
		public string Title { get; set; }
		public string Message { get; set; }
		public int Points { get; set; }
		public DateTime UnlockTimestamp { get; set; }
		/// <summary>
		/// For example, Message "First visit" with 5 points gives "First visit (5 pts)".
		/// </summary>
		public string MessageAndPoints { get { return String.Format ("{0} ({1} pts)", Message, Points); } }
	}
}
