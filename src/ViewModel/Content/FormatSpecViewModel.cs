/*
 * Loads the format specification XML embedded in this assembly, deserializes it to FormatSpec, and
 * builds one FormatSpecGroupViewModel per group in file order. Loading and building happen
 * together under a lock the first time a spec is obtained; after that, Load does nothing. If the
 * resource is missing, an error is logged and a later Load tries again. TryFindFormat searches the
 * groups in order and returns the first group containing the format, with its entry.
 */
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Xml.Serialization;
using Talrotro.FunctionBuilder.Common.Data;
using Talrotro.FunctionBuilder.Common.ExtensionMethods;
using Talrotro.FunctionBuilder.Common.Logging;
using Unity;

namespace Talrotro.FunctionBuilder.UI.ViewModel.Content
{
    public class FormatSpecViewModel : BaseViewModel
    {
        #region DependencyInjection

        [Dependency]
        public IUnityContainer Container { get; set; }

        [Dependency]
        public IFbLogger Logger { get; set; }

        #endregion

        private FormatSpec _formatSpec;

        /// <summary>
        /// Guards the one-time load so concurrent Load calls deserialize only once.
        /// </summary>
        private readonly object _syncObject = new object();

        #region Constructor

        public FormatSpecViewModel()
        {
            Groups = new ObservableCollection<FormatSpecGroupViewModel>();
        }

        #endregion

        #region Properties

        private ObservableCollection<FormatSpecGroupViewModel> _groups;

        public ObservableCollection<FormatSpecGroupViewModel> Groups
        {
            get { return _groups; }
            set
            {
                if (_groups == value)
                {
                    return;
                }
                _groups = value;
                OnPropertyChanged("Groups");
            }
        }

        #endregion

        #region Methods

        public bool TryFindFormat(string formatString, out FormatSpecGroupViewModel group, out FormatSpecEntryViewModel entry)
        {
            // The lambda writes foundEntry each time it runs. FirstOrDefault stops at the first
            // group that finds the format, so foundEntry holds that group's entry. If no group
            // matches, the last call left it null; with no groups it stays null.
            FormatSpecEntryViewModel foundEntry = null;
            group = Groups.FirstOrDefault(g => g.TryFindFormat(formatString, out foundEntry));
            entry = foundEntry;
            return group != null && foundEntry != null;
        }

        public void Load()
        {
            const string resourcePath = @"Talrotro.FunctionBuilder.UI.Content.FormatSpec.xml";

            // Groups are built inside this check too, so they are filled only on the first
            // successful load and are not rebuilt by later calls.
            if (_formatSpec == null)
            {
                lock (_syncObject)
                {
                    if (_formatSpec == null)
                    {
                        // Note that it is a really slow to deserialize into FormatSpec type (technically object type so it creates a new serializer every time), just load it once and cache it.
                        var fileStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath);

                        // A null stream means the resource name was not found in the assembly.
                        if (fileStream != null)
                        {
                            var ax = new XmlSerializer(typeof(FormatSpec));
                            using (var reader = new StreamReader(fileStream))
                            {
                                XmlReader xmlReader = new XmlTextReader(reader);
                                // "as" yields null if the root object is not a FormatSpec; groups
                                // are then not built, and the next Load tries again.
                                _formatSpec = ax.Deserialize(xmlReader) as FormatSpec;
                            }
                        }
                        else
                        {
                            var message = string.Format("Can't find resource with path '{0}'", resourcePath);
                            Logger.GetLogger(this).Error(message);
                        }
                    }

                    if (_formatSpec != null)
                    {
                        // Cleared before filling so the collection holds only the groups from the
                        // loaded spec.
                        Groups.Clear();

                        _formatSpec.Groups.ForEach(fsg =>
                        {
                            // Resolved through the container so each group view model receives its
                            // injected Container and Logger before SetFormatSpecGroup uses them.
                            var groupViewModel = Container.Resolve<FormatSpecGroupViewModel>();
                            groupViewModel.SetFormatSpecGroup(fsg);
                            Groups.Add(groupViewModel);
                        });
                    }
                }
            }
        }

        #endregion
    }
}
