/*
 * Holds a fixed table of default DCOM permissions, keyed first by permission set and then by SID
 * string, built once in the static constructor. Each entry is a Permissions object whose listed
 * limits are marked allowed, while limits not listed read back as null rather than false. Callers
 * enumerate the sets through Sets and fetch one set's SID map with GetPermissions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dcom = QuabeNix.RemoteAdminRepair.Engine.Dcom;

namespace QuabeNix.RemoteAdminRepair.Engine.Dcom
{
	static class DefaultPermissions
	{
		/// <summary>
		/// The outer key is the permission set and the inner key is the SID string; only AddDefault
		/// fills it, during static construction.
		/// </summary>
		static readonly Dictionary<PermissionSet, Dictionary<String, Permissions>> Permissions = new Dictionary<PermissionSet, Dictionary<String, Permissions>>();

		static DefaultPermissions()
		{
			AddDefault(Dcom.PermissionSet.DefaultAccessPermission,
				"S-1-5-10", Limit.Local, Limit.Remote);
			AddDefault(Dcom.PermissionSet.DefaultAccessPermission,
				"S-1-5-18", Limit.Local);
			AddDefault(Dcom.PermissionSet.DefaultAccessPermission,
				"S-1-5-32-544", Limit.Local, Limit.Remote);
			AddDefault(Dcom.PermissionSet.DefaultLaunchPermission,
				"S-1-5-18", Limit.Local, Limit.LocalActivation);
			AddDefault(Dcom.PermissionSet.DefaultLaunchPermission,
				"S-1-5-32-544", Limit.Local, Limit.LocalActivation,
				Limit.Remote, Limit.RemoteActivation);
			AddDefault(Dcom.PermissionSet.DefaultLaunchPermission,
				"S-1-5-4", Limit.Local, Limit.LocalActivation);
			AddDefault(Dcom.PermissionSet.MachineAccessRestriction,
				"S-1-1-0", Limit.Local, Limit.Remote);
			AddDefault(Dcom.PermissionSet.MachineAccessRestriction,
				"S-1-5-32-559", Limit.Local, Limit.Remote);
			AddDefault(Dcom.PermissionSet.MachineAccessRestriction,
				"S-1-5-32-562", Limit.Local, Limit.Remote);
			AddDefault(Dcom.PermissionSet.MachineAccessRestriction,
				"S-1-5-7", Limit.Local);
			AddDefault(Dcom.PermissionSet.MachineLaunchRestriction,
				"S-1-1-0", Limit.Local, Limit.LocalActivation);
			AddDefault(Dcom.PermissionSet.MachineLaunchRestriction,
				"S-1-5-32-544", Limit.Local, Limit.LocalActivation,
				Limit.Remote, Limit.RemoteActivation);
			AddDefault(Dcom.PermissionSet.MachineLaunchRestriction,
				"S-1-5-32-559", Limit.Local, Limit.LocalActivation,
				Limit.Remote, Limit.RemoteActivation);
			AddDefault(Dcom.PermissionSet.MachineLaunchRestriction,
				"S-1-5-32-562", Limit.Local, Limit.LocalActivation,
				Limit.Remote, Limit.RemoteActivation);
		}

		public static PermissionSet[] Sets
		{
			get
			{
				return Permissions.Keys.ToArray();
			}
		}

		/// <summary>
		/// Creates the inner map the first time a set is used; repeating a set and SID pair
		/// replaces the earlier entry.
		/// </summary>
		static void AddDefault( PermissionSet permissionSet, String sid, params Limit[] limits )
		{
			if (!Permissions.ContainsKey(permissionSet))
				Permissions[permissionSet] = new Dictionary<String, Permissions>();

			Permissions[permissionSet][sid] = new Permissions( limits );
		}

		/// <summary>
		/// Throws KeyNotFoundException for a set with no defaults; the inner map is returned as is,
		/// so changes to it alter the shared table.
		/// </summary>
		public static IDictionary<String, Permissions> GetPermissions( PermissionSet set )
		{
			return Permissions[set];
		}
	}

	class Permissions
	{
		readonly Dictionary<Limit, Boolean> Values = new Dictionary<Limit, bool>();

		public Permissions() { }
		public Permissions( params Limit[] limits )
		{
			foreach (var limit in limits)
				Values[limit] = true;
		}

		#region Internal
		/// <summary>
		/// Gives three states: true or false when the limit was set explicitly, and null when it
		/// was never recorded, for example Remote on the S-1-5-18 access entry.
		/// </summary>
		public Boolean? GetPermission( Limit limit )
		{
			if ( Values.ContainsKey( limit ) )
				return Values[ limit ];
			return null;
		}

		public void SetPermission( Limit limit, Boolean allow )
		{
			Values[ limit ] = allow;
		}

		#endregion
	}
}
