namespace TunaDesktop.Controls
{
	public class PresetsContainerControl : System.Windows.Controls.UserControl, System.Windows.Markup.IComponentConnector
	{
		public System.Func<int,string> TipMethod
		{
		
		  get;
		  set;
		}
		
		private readonly System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames blinking = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
		
		private readonly System.Windows.Media.Animation.Storyboard goBlinkState = new System.Windows.Media.Animation.Storyboard();
		
		private readonly System.Windows.Media.Animation.DoubleAnimation hide = new System.Windows.Media.Animation.DoubleAnimation();
		
		private readonly System.Windows.Media.Animation.DoubleAnimation show = new System.Windows.Media.Animation.DoubleAnimation();
		
		private StreamLib.Scheduling.SimpleScheduler scheduler = new StreamLib.Scheduling.SimpleScheduler();
		
		public PresetsContainerControl()
		{
		this.InitializeComponent();
		
		this.presets = System.Linq.Enumerable.ToList<CustomPresetButton>(System.Linq.Enumerable.Cast<CustomPresetButton>(System.Linq.Enumerable.Where<System.Windows.UIElement>(System.Linq.Enumerable.Cast<System.Windows.UIElement>(this.presetsContainer.Children), (System.Windows.UIElement el) => {
						return el is CustomPresetButton;
					})));
		
		this.SetupAnimations();
		
		this.SetupHandlers();
		}
		
		private readonly System.Collections.Generic.IList<CustomPresetButton> presets;
		
		private System.Windows.Media.Animation.Storyboard blinkSb;
		
		public int SelectedIndex
		{
		
		  get
		  {
		    return this.selectedIndex;
		  }
		
		  set
		  {
		    this.selectedIndex = value;
		    for (int i = 0; i < this.presets.Count; i++)
		    {
		      CustomPresetButton current = this.presets[i];
		      current.IsChecked = i == this.selectedIndex;
		    }
		  }
		}
		
		private int selectedIndex;
		
		public bool StoreMode
		{
		
		  get
		  {
		    return this.storeMode;
		  }
		
		  set
		  {
		    this.storeMode = value;
		    if (this.storeMode)
		    {
		      foreach (CustomPresetButton current in this.presets)
		      {
		        current.Enabled = true;
		      }
		    }
		    this.Flash(this.storeMode);
		  }
		}
		
		private bool storeMode;
		
		public event System.EventHandler PresetChanged;
		
		public event System.EventHandler PresetStore;
		
		public void Deselect()
		{
		foreach (CustomPresetButton current in this.presets)
		{
		current.IsChecked = false;
		}
		
		this.selectedIndex = -1;
		}
		
		private void SetupHandlers()
		{
			{
				int i = 0;
		while ((i < this.presets.Count))
		{
		CustomPresetButton current = this.presets[i];
		int index = i;
		current.Checked += (object s, System.Windows.RoutedEventArgs e) => {
					this.OnPresetChanged(index);
				};
		int maxStringLen = 80;
		current.TipMethod = () => {
					if (!this.StoreMode)
					{
						if ((this.TipMethod != null))
						{
							return this.TrimString(this.TipMethod(index), maxStringLen);
						}
						else {
							return default(string);
						}
					}
					else {
						if ((this.TipMethod == null))
						{
							return string.Concat("Store as Preset ", (index + 1));
						}
						else {
							string tip = this.TrimString(this.TipMethod(index), maxStringLen);
							if ((tip == null))
							{
								return string.Concat("Store as Preset ", (index + 1));
							}
							else {
								if (string.IsNullOrWhiteSpace(tip))
								{
									return string.Concat("Overwrite Preset ", (index + 1), "?");
								}
								else {
									return string.Concat("Replace ", tip, "?");
								}
							}
						}
					}
				};
		i++;
		}
		}
		}
		
		private string TrimString(string inString, int maxLen)
		{
		if (string.IsNullOrEmpty(inString) || inString.Length <= maxLen)
		{
		return inString;
		}
		else {
		return string.Concat(inString.Substring(0, (maxLen - 3)), "...");
		}
		}
		
		private void OnPresetChanged(int presetIndex)
		{
		this.selectedIndex = presetIndex;
		if (!this.storeMode)
		{
		System.EventHandler presetChanged = this.PresetChanged;
		if ((presetChanged != null))
		{
		presetChanged(this, System.EventArgs.Empty);
		}
		}
		else {
		this.StoreMode = false;
		System.EventHandler presetStore = this.PresetStore;
		if ((presetStore != null))
		{
		presetStore(this, System.EventArgs.Empty);
		}
		}
		}
		
		private void Flash(bool flash)
		{
			{
				CustomPresetButton button;
				System.Windows.Controls.Grid unselected;
				System.Windows.Controls.Grid selected;
				System.Windows.Shapes.Ellipse blink;
				System.Collections.Generic.IEnumerator<CustomPresetButton> enumerator = this.presets.GetEnumerator();
				try {
					while (enumerator.MoveNext())
					{
						button = enumerator.Current;
						System.Windows.NameScope.SetNameScope(button, new System.Windows.NameScope());
						unselected = ((System.Windows.Controls.Grid)(button.Template.FindName("unselected", button)));
						selected = ((System.Windows.Controls.Grid)(button.Template.FindName("selected", button)));
						blink = ((System.Windows.Shapes.Ellipse)(button.Template.FindName("blink", button)));
						button.RegisterName("selected", selected);
						button.RegisterName("unselected", unselected);
						button.RegisterName("blink", blink);
						System.Windows.Media.Animation.Storyboard.SetTargetName(this.blinking, blink.Name);
						System.Windows.Media.Animation.Storyboard.SetTargetProperty(this.blinking, new System.Windows.PropertyPath(System.Windows.UIElement.OpacityProperty));
						if (flash)
						{
							this.blinkSb.Begin(button, true);
						}
						else {
							this.blinkSb.Stop(button);
						}
					}
				}
				finally {
					enumerator.Dispose();
				}
			}
		}
		
		private void SetupAnimations()
		{
		this.blinkSb = new System.Windows.Media.Animation.Storyboard();
		double cycleSeconds = 1;
		System.Windows.Media.Animation.LinearDoubleKeyFrame halftimeBlink = new System.Windows.Media.Animation.LinearDoubleKeyFrame();
		double blinksPerSecond = 6;
		halftimeBlink.KeyTime = System.TimeSpan.FromSeconds((cycleSeconds / blinksPerSecond));
		halftimeBlink.Value = 0.5;
		System.Windows.Media.Animation.LinearDoubleKeyFrame fadeOut = new System.Windows.Media.Animation.LinearDoubleKeyFrame();
		fadeOut.KeyTime = System.TimeSpan.FromSeconds((4 * (cycleSeconds / blinksPerSecond)));
		fadeOut.Value = 0;
		this.blinking.KeyFrames.Add(halftimeBlink);
		this.blinking.KeyFrames.Add(fadeOut);
		this.blinking.Duration = System.TimeSpan.FromSeconds(cycleSeconds);
		this.blinking.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
		this.blinkSb.Children.Add(this.blinking);
		this.hide.To = 0;
		this.hide.From = 1;
		this.hide.Duration = System.TimeSpan.FromSeconds(0);
		this.show.To = 1;
		this.show.From = 0;
		this.show.Duration = System.TimeSpan.FromSeconds(0);
		this.goBlinkState.Children.Add(this.hide);
		this.goBlinkState.Children.Add(this.show);
		this.blinkSb.RepeatBehavior = System.Windows.Media.Animation.RepeatBehavior.Forever;
		}
		
		public CustomPresetButton this[int index]
		{
		
		  get
		  {
		    return this.presets[index];
		  }
		}
		
		/// <summary>
		/// InitializeComponent
		/// </summary>
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (this._contentLoaded)
			{
                return;
			}
			this._contentLoaded = true;
			System.Uri resourceLocater = new System.Uri("/ObmeVik;component/controls/presetscontainercontrol.xaml", System.UriKind.Relative);
			System.Windows.Application.LoadComponent(this, resourceLocater);
		}

		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		internal System.Delegate _CreateDelegate(System.Type delegateType, string handler)
		{
			return System.Delegate.CreateDelegate(delegateType, this, handler);
		}
		
		[System.Diagnostics.DebuggerNonUserCode()]
		[System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
		[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Never)]
		void System.Windows.Markup.IComponentConnector.Connect(int connectionId, object target)
		{
		switch (connectionId)
		{
		case 1:
		this.UserControl = ((PresetsContainerControl)(target));
		return;
		case 2:
		this.LayoutRoot = ((System.Windows.Controls.Grid)(target));
		return;
		case 3:
		this.presetsContainer = ((System.Windows.Controls.StackPanel)(target));
		return;
		}
		this._contentLoaded = true;
		}
		
        internal PresetsContainerControl UserControl;
        
        internal System.Windows.Controls.Grid LayoutRoot;
        
        internal System.Windows.Controls.StackPanel presetsContainer;
        
        private bool _contentLoaded;
    }
}
