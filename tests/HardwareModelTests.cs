/*
 * Checks that name lookups on mainframe, group and recorder collections return the first item
 * added under an exact, case-sensitive name. They return null when nothing matches or when the
 * collection is empty.
 */
using Xunit;

namespace Perception.RPC.Demo.Tests
{
	public class HardwareModelTests
	{
		[Fact]
		public void LookupsTakeFirstExactMatchOrNull()
		{
			MainframesClass oMainframes = new MainframesClass();
			MainframeClass oFirst = new MainframeClass("MX1");
			oMainframes.AddMainframe(oFirst);
			// A second item with the same name is added without error, yet the lookup still
			// returns the first one.
			oMainframes.AddMainframe(new MainframeClass("MX1"));
			Assert.Same(oFirst, oMainframes.GetMainframe("MX1"));
			Assert.Null(oMainframes.GetMainframe("mx1"));
			Assert.Null(new MainframesClass().GetMainframe("MX1"));

			GroupsClass oGroups = new GroupsClass();
			GroupClass oGroup = new GroupClass("Group A");
			oGroups.AddGroup(oGroup);
			Assert.Same(oGroup, oGroups.GetGroup("Group A"));
			Assert.Null(oGroups.GetGroup("Group B"));

			// A group holds recorders as a mainframe does.
			RecorderClass oRecorder = new RecorderClass("Rec1");
			oGroup.AddRecorder(oRecorder);
			oGroup.AddRecorder(new RecorderClass("Rec1"));
			Assert.Same(oRecorder, oGroup.GetRecorder("Rec1"));
			Assert.Null(oGroup.GetRecorder("REC1"));
		}
	}
}
