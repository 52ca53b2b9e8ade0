using Facebook.Unity.Example;
using UnityEngine;
using Xunit;

namespace Siege.Tests.PluginScripts
{
	public class FacebookExampleMenuTests
	{
		public FacebookExampleMenuTests() { EngineLoop.Reset(); }

		// The SDK's example menus are internal to the game's assembly.
		static MenuBase Press(string menuName, string button) {
			var menu = (MenuBase)new GameObject("Menu").AddComponent(typeof(MenuBase).Assembly.GetType("Facebook.Unity.Example." + menuName));
			menu.typedText["Product: "] = "gems";
			menu.pressedButton = button;
			EngineLoop.Run(1);
			return menu;
		}

		[Fact]
		public void CallPayIsAnsweredCancelledWithoutBilling() {
			Assert.StartsWith("Cancelled Response", Press("Pay", "Call Pay").LastResponse);
		}

		[Fact]
		public void GetAppLinkIsAnsweredWithoutALink() {
			Assert.Equal("Success Response: {}", Press("AppLinks", "Get App Link").LastResponse);
		}
	}
}
