/*
 * Chooses one data template for every search result from the DisplayStyle property alone; the item
 * and container passed in are not consulted, so all items shown through one selector share a
 * template.
 */
using System.Windows;
using System.Windows.Controls;
using Search.Configuration.Model;

namespace Search.UI.Controls
{
    public class SearchResultTemplateSelector : DataTemplateSelector
    {
        public DataTemplate MockDataTemplate { get; set; }

        public DataTemplate StandardDataTemplate { get; set; }

        public DataTemplate AppDataTemplate { get; set; }

        public DataTemplate MusicDataTemplate { get; set; }

        public DataTemplate VideoDataTemplate { get; set; }

        public DataTemplate PhotoDataTemplate { get; set; }

        public DataTemplate FileAndFolderDataTemplate { get; set; }

        public DataTemplate MultipleColumnTextTemplate { get; set; }

        /// <summary>
        /// Read on each SelectTemplate call, so a change applies only to items templated after it.
        /// </summary>
        public DisplayStyle DisplayStyle { get; set; }
        
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            // History maps to MockDataTemplate, and any style without its own case falls to
            // StandardDataTemplate; a template property left unset makes this return null.
            switch (DisplayStyle)
            {
                case DisplayStyle.History:
                    return MockDataTemplate;
                case DisplayStyle.App:
                    return AppDataTemplate;
                case DisplayStyle.Video:
                    return VideoDataTemplate;
                case DisplayStyle.Thumbnail:
                    return PhotoDataTemplate;
                case DisplayStyle.Music:
                    return MusicDataTemplate;
                case DisplayStyle.File:
                    return FileAndFolderDataTemplate;
                case DisplayStyle.MultipleColumnText:
                    return MultipleColumnTextTemplate;
                default:
                    return StandardDataTemplate;
            }
        }
    }
}
