/*
 * Gives the menu's combo panel ScrollList two input arrays and reads back the rows it fills. The
 * rows are put in screen order, top first. The first two rows show their counts and input icons;
 * the third row gets null data and its main object is hidden.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

// ScrollList fills its recycled rows from data through SendMessage (OnUpdateItem, OnHideItem, SetItemIndex).
public class ScrollListTests {
	[Fact]
	public void ComboRowsShowTheirInputsAndHideWhenTheDataRunsOut() {
		SceneTests.Fresh();
		Host.LoadScene("menu");
		Host.Frames(2);
		GameObject panel = GameObject.FindWithTag("GameController").transform.Find("Canvas/ComboPanel").gameObject;
		panel.SetActive(true);
		ScrollList list = panel.GetComponentInChildren<ScrollList>();
		list.data = new object[] { new[] { "tap", "up" }, new[] { "tap", "no", "RIGHT" } };
		Host.Frames(2);
		// Sorting by negated y puts the highest row first.
		ComboItem[] rows = list.GetComponentsInChildren<ComboItem>(true).OrderBy(r => r.transform.position.y * -1).ToArray();
		Assert.True(rows.Length > 2);
		// The count texts "2" and "3" equal the lengths of the two input arrays.
		Assert.Equal("2", rows[0].text.text);
		Assert.Equal(new[] { "circle_fill", "up_fill" }, rows[0].inputHistory.Cast<Transform>().Select(t => t.GetComponent<UnityEngine.UI.Image>().sprite.name));
		Assert.Equal("3", rows[1].text.text);
		// The second entry holds three strings but shows two icons, and the last one is the yellow
		// "just" sprite.
		UnityEngine.UI.Image just = rows[1].inputHistory.GetChild(1).GetComponent<UnityEngine.UI.Image>();
		Assert.Equal(2, rows[1].inputHistory.childCount);
		Assert.Equal("up_just_fill", just.sprite.name);
		Assert.Equal(Color.yellow, just.color);
		Assert.Null(rows[2].data);
		Assert.False(rows[2].main.activeSelf);
		Assert.Empty(Host.Errors);
	}
}
