/*
 * Checks that assigning names to an EmojiConfig builds a map from each name to its index, with a
 * repeated name keeping its last position.
 */
using UnityEngine;
using Xunit;

namespace Siege.Tests.UnityScripts
{
	public class EmojiConfigTests
	{
		[Fact]
		public void MapGivesEachNameItsRectIndexWithTheLastDuplicateWinning() {
			var config = ScriptableObject.CreateInstance<ui.EmojiConfig>();
			config.names = new[] { "smile", "heart", "smile" };

			Assert.Equal(2, config.map["smile"]);
			Assert.Equal(1, config.map["heart"]);
			Assert.Equal(2, config.map.Count);
		}
	}
}
