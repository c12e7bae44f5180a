using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using Welririx.Core.Business;
using Welririx.Core.Data;

namespace Welririx.Core.Security
{
	/// <summary>
	/// A user of the sign-in stand-in (table core.users) with its access ids, its resource rights
	/// (a right on a path also covers the paths below it) and its preferences.
	/// </summary>
	public class User : Component, IUserInfo
	{
		private readonly List<int> _access = new List<int>();
		private readonly List<string> _rights = new List<string>();
		private IDictionary _preferences;

		public User()
			: base("core", "users")
		{
			UserID = "";
			UserName = "";
		}

		public string UserID { get; set; }
		public string UserName { get; set; }

		public override IUserInfo UserInfo
		{
			get { return this; }
			set { }
		}

		/// <summary>The connection string the user's queries run on.</summary>
		public object UsersDefaultProvider
		{
			get { return ServerApplication.ConnectionString; }
		}

		/// <summary>The user with its access ids and rights, or null when there is no such user.</summary>
		public static IUserInfo Load(string userId)
		{
			User user = new User();
			user.UserID = userId ?? "";
			Result result = user.LoadByKey();
			if (!result.IsSuccess || result.IsNoDataFound)
				return null;
			foreach (DataRow row in Db.Query(null, "SELECT accessid FROM core.useraccess WHERE userid = @p0", user.UserID).Rows)
				user._access.Add((int)row[0]);
			foreach (DataRow row in Db.Query(null, "SELECT resourcepath FROM core.userright WHERE userid = @p0", user.UserID).Rows)
				user._rights.Add(((string)row[0]).TrimEnd('/'));
			return user;
		}

		public bool HasAccess(int accessId)
		{
			return _access.Contains(accessId);
		}

		public bool HaveAccRight(string resourcePath)
		{
			return _rights.Exists(right => string.Equals(resourcePath, right, StringComparison.OrdinalIgnoreCase)
				|| resourcePath.StartsWith(right + "/", StringComparison.OrdinalIgnoreCase));
		}

		public bool HaveAccRight(string resourcePath, string resourcePath2)
		{
			return HaveAccRight(resourcePath) || HaveAccRight(resourcePath2);
		}

		/// <summary>The user's preferences; setting one writes it to the database.</summary>
		public IDictionary Preferences
		{
			get
			{
				if (_preferences == null)
					_preferences = new UserPreferences(UserID);
				return _preferences;
			}
		}

		/// <summary>Preferences of one user, read at creation and written through on set.</summary>
		private class UserPreferences : Hashtable
		{
			private readonly string _userId;

			public UserPreferences(string userId)
			{
				_userId = userId;
				foreach (DataRow row in Db.Query(null, "SELECT prefkey, prefvalue FROM core.userpref WHERE userid = @p0", userId).Rows)
					base[row[0]] = row[1];
			}

			public override object this[object key]
			{
				get { return base[key]; }
				set
				{
					Db.Execute(null, "INSERT INTO core.userpref (userid, prefkey, prefvalue) VALUES (@p0, @p1, @p2)"
						+ " ON CONFLICT (userid, prefkey) DO UPDATE SET prefvalue = EXCLUDED.prefvalue",
						_userId, key.ToString(), Convert.ToString(value));
					base[key] = value;
				}
			}
		}
	}
}
