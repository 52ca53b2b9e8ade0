/*
 * Checks that a MainMenuHorizontalScrollLock placed under the main menu turns off the menu's
 * horizontal page scroll while one of its drags runs and turns it back on when the drag ends.
 * Setting CanLock to false keeps a new drag from touching the page scroll.
 */
using Dalvodor.Siege.Game;
using Siege.Tests.Game;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace Siege.Tests.Social
{
	public class MainMenuScrollLockTests
	{
		[Fact]
		public void DraggingAPagesListHoldsThePageSwipeUntilTheDragEnds()
		{
			using (var run = new GameRun())
			{
				run.Login();
				var menu = run.Pmc.mainMenu;
				var list = new GameObject("CardList");
				list.transform.SetParent(menu.transform);
				var scrollLock = list.AddComponent<MainMenuHorizontalScrollLock>();
				var drag = new PointerEventData(null);

				scrollLock.OnBeginDrag(drag);
				// One frame runs after each event before the flag is read, so the change is only
				// checked after the engine has processed a frame.
				EngineLoop.Run(1);
				Assert.False(menu.pageScroll.horizontal);
				scrollLock.OnEndDrag(drag);
				EngineLoop.Run(1);
				Assert.True(menu.pageScroll.horizontal);

				// A lock switched off leaves the swipe alone.
				scrollLock.CanLock = false;
				scrollLock.OnBeginDrag(drag);
				EngineLoop.Run(1);
				Assert.True(menu.pageScroll.horizontal);
			}
		}
	}
}
