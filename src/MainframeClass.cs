/*
 * An in-memory tree of named items: a mainframe list holds mainframes, each mainframe holds
 * recorders, and each recorder holds channels. Groups reuse the mainframe shape, so a group holds
 * recorders in the same way. Names are set only in constructors. The Add methods append without
 * checking for duplicates, and the list properties expose the lists themselves, so callers can
 * also modify them directly.
 */
using System.Collections.Generic;

namespace Perception.RPC.Demo
{
	public class ChannelClass
	{
		private string m_strName;
		public string Name
		{
			get
			{
				return m_strName;
			}
		}
		public ChannelClass( string aName )
		{
			m_strName = aName;
		}
	}
	public class RecorderClass
	{
		private string m_strName;
		private List<ChannelClass> m_Channels = new List<ChannelClass>();
		public List<ChannelClass> Channels
		{
			get
			{
				return m_Channels;
			}
		}
		public void AddChannel(ChannelClass aNewChannel)
		{
			m_Channels.Add(aNewChannel);
		}
		public string Name
		{
			get
			{
				return m_strName;
			}
		}
		public RecorderClass(string aName)
		{
			m_strName = aName;
		}
	}

	/// <summary>
	/// Adds no members; a group is a named mainframe used to collect recorders.
	/// </summary>
	public class GroupClass : MainframeClass
	{
		public GroupClass(string aName) : base(aName)
		{
		}
	}
	public class MainframeClass
	{
		protected string m_strName;
		protected List<RecorderClass> m_Recorders = new List<RecorderClass>();
		public List<RecorderClass> Recorders
		{
			get
			{
				return m_Recorders;
			}
		}
		public void AddRecorder(RecorderClass aNewRecorder)
		{
			m_Recorders.Add(aNewRecorder);
		}
		public string Name
		{
			get
			{
				return m_strName;
			}
		}
		public MainframeClass( string aName )
		{
			m_strName = aName;
		}
		/// <summary>
		/// Linear scan with case-sensitive string equality. It returns the first recorder whose
		/// name matches, so a later duplicate is never found, and it returns null when none
		/// matches. A null argument matches a recorder whose name is null.
		/// </summary>
		internal RecorderClass GetRecorder(string aRecorder)
		{
			for ( int ii = 0 ; ii < m_Recorders.Count ; ii++ )
			{
				if(m_Recorders[ii].Name == aRecorder)
				{
					return m_Recorders[ii];
				}
			}
			return null;
		}
	}
	public class GroupsClass
	{
		private List<GroupClass> m_Groups = new List<GroupClass>();
		public List<GroupClass> Groups
		{
			get
			{
				return m_Groups;
			}
		}
		public void AddGroup(GroupClass aNewGroup)
		{
			m_Groups.Add(aNewGroup);
		}
		/// <summary>
		/// Same first-match rules as GetRecorder: case-sensitive comparison, earliest duplicate
		/// wins, and null when no group has that name.
		/// </summary>
		internal GroupClass GetGroup(string aGroupName)
		{
			for(int ii = 0 ; ii < m_Groups.Count ; ii++)
			{
				if(m_Groups[ii].Name == aGroupName)
				{
					return m_Groups[ii];
				}
			}
			return null;
		}
	}
	public class MainframesClass
	{
		private List<MainframeClass> m_Mainframes = new List<MainframeClass>();
		public List<MainframeClass> Mainframes
		{
			get
			{
				return m_Mainframes;
			}
		}
		public void AddMainframe(MainframeClass aNewMainframe)
		{
			m_Mainframes.Add(aNewMainframe); 
		}
		/// <summary>
		/// Returns the first mainframe with an exactly matching name, or null. Because groups are
		/// MainframeClass objects, a group added here can be returned too.
		/// </summary>
		internal MainframeClass GetMainframe(string aMainframe)
		{
			for ( int ii = 0 ; ii < m_Mainframes.Count ; ii++ )
			{
				if ( m_Mainframes[ii].Name == aMainframe )
				{
					return m_Mainframes[ii];
				}
			}
			return null;
		}
	}
}
