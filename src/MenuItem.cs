/*
 * Holds one menu entry's text, info message, selection callback, optional update callback and
 * flags; both constructors share SetDefaultValues, so items start unselected, rendered and without
 * an update callback.
 */
namespace Fitba
{
	public class MenuItem
	{
		public string InfoMessage;
		public string Description;
		public UpdateMenuFunc SelectedFunction;
		public UpdateMenuFunc UpdateFunction;
		public bool IsSelected;
		public bool Render;


		public MenuItem(string Desc, UpdateMenuFunc SelectedFunc, string Info)
		{
			SetDefaultValues(Desc, SelectedFunc, Info);
		}

		public MenuItem(string Desc, UpdateMenuFunc SelectedFunc, string Info, bool aRender)
		{
			SetDefaultValues(Desc, SelectedFunc, Info);

			// Must follow SetDefaultValues, which resets Render to true and would otherwise
			// overwrite aRender.
			Render = aRender;
		}

		void SetDefaultValues(string Desc, UpdateMenuFunc SelectedFunc, string Info)
		{
			Description = Desc;
			SelectedFunction = SelectedFunc;
			IsSelected = false;
			InfoMessage = Info;

			UpdateFunction = null;

			Render = true;
		}



	}
}
