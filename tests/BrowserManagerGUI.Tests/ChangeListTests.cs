/*
 * Checks ChangeList.FindChange against five changes with ids 1 to 5 whose types alternate HP and
 * QS.
 */
using m3comLib;
using Xunit;

namespace BrowserManagerGUI.Tests
{
    public class ChangeListTests
    {
        [Fact]
        public void FindsTheNewestChangeOfTheTypeNotAboveTheLastId()
        {
            var state = new State();
            string[] types = { "HP", "QS", "HP", "QS", "HP" };
            for (int i = 0; i < types.Length; i++)
            {
                state.Changes.Add(new ChangeEntry { Id = i + 1, Type = types[i] });
            }
            TestState.Write(state);

            // With last id 4, the HP changes are 1, 3 and 5; id 5 lies above 4, so 3 is the
            // newest. QS with last id 1 finds nothing, as the first QS has id 2.
            Assert.Equal(3, ChangeList.FindChange(4, "HP").Id);
            Assert.Equal(4, ChangeList.FindChange(4, "QS").Id);
            Assert.Equal(5, ChangeList.FindChange(9, "HP").Id);
            Assert.Null(ChangeList.FindChange(1, "QS"));
            Assert.Null(ChangeList.FindChange(9, "DFLT"));
        }
    }
}
