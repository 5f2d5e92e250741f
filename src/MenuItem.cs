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


		public MenuItem(string Desc, UpdateMenuFunc UpdateFunc, string Value)
		{
			SetDefaultValues(Desc, UpdateFunc, Value);
		}

		public MenuItem(string Desc, UpdateMenuFunc UpdateFunc, string Value, bool aRender)
		{
			SetDefaultValues(Desc, UpdateFunc, Value);

			Render = aRender;
		}

		void SetDefaultValues(string Desc, UpdateMenuFunc UpdateFunc, string Value)
		{
			Description = Desc;
			SelectedFunction = UpdateFunc;
			IsSelected = false;
			InfoMessage = Value;

			UpdateFunction = null;

			Render = true;
		}



	}
}
