/*
 * Supplies fixed JLink choices for the UI: five interfaces numbered 0 to 4 in list order and six
 * speed presets, with SWD and 4000 selected by default. Each helper's ToString returns its Name,
 * which is the text a selector displays.
 */
namespace ProgrammerWPF.ViewModels
{
    public class JLinkInterfaceHelper
    {
        public string Name { get; set; }
        public int Interface { get; set; }
        public override string ToString() => Name;
    }

    public class JLinkSpeedHelper
    {
        public string Name { get; set; }
        public int Speed { get; set; }
        public override string ToString() => Name;
    }

    public class JLinkPortViewModel : ViewModelBase
    {

        public JLinkPortViewModel()
        {
            InterfaceList = new JLinkInterfaceHelper[] {
                new JLinkInterfaceHelper { Name = "JTAG", Interface = 0 },
                new JLinkInterfaceHelper { Name = "SWD", Interface = 1 },
                new JLinkInterfaceHelper { Name = "ICSP", Interface = 2 },
                new JLinkInterfaceHelper { Name = "C2", Interface = 3 },
                new JLinkInterfaceHelper { Name = "CJTAG", Interface = 4 },
            };
            // Defaults are positional: InterfaceList[1] is SWD and SpeedList[2] is 4000, so
            // reordering the arrays changes the defaults.
            SelectInterface = InterfaceList[1];

            SpeedList = new JLinkSpeedHelper[] {
                new JLinkSpeedHelper { Name = "50000", Speed = 50000  },
                new JLinkSpeedHelper { Name = "8000", Speed =8000  },
                new JLinkSpeedHelper { Name = "4000", Speed =4000 },
                new JLinkSpeedHelper { Name = "1000", Speed = 1000 },
                new JLinkSpeedHelper { Name = "500", Speed = 500 },
                new JLinkSpeedHelper { Name = "100", Speed = 100 } };

            SelectSpeed = SpeedList[2];
        }

        public JLinkInterfaceHelper[] InterfaceList { get; private set; }
        private JLinkInterfaceHelper selectinterface;
        /// <summary>
        /// The helpers are plain classes compared by reference, so a selection must be one of these
        /// array instances for a bound selector to show it.
        /// </summary>
        public JLinkInterfaceHelper SelectInterface
        {
            get { return selectinterface; }
            set { SetProperty(ref selectinterface, value); }
        }

        public JLinkSpeedHelper[] SpeedList { get; private set; }
        private JLinkSpeedHelper selectspeed;
        public JLinkSpeedHelper SelectSpeed
        {
            get { return selectspeed; }
            set { SetProperty(ref selectspeed, value); }
        }


    }
}
