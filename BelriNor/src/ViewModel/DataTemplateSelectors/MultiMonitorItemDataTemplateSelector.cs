/*
 * Picks the WPF data template for a MultiMonitorItem by the runtime type of its ConetDevice. An
 * HGController maps to the resource key "HGDataTemplate" and an HLGController to
 * "HLGDataTemplate". The key is resolved through FindResource on the container element, so the
 * resource must be reachable from that element's resource scope. Any other combination of input
 * throws ArgumentException rather than returning a template.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using Solriro.Models.Managers;
using BelriNor.Model;
using BelriNor.Model.Managers;
using BelriNor.ViewModel.Items;

namespace BelriNor.ViewModel.DataTemplateSelectors
{
    /// <summary>
    /// ひとつめのツリーのテンプレートセレクター
    /// </summary>
    public class MultiMonitorItemDataTemplateSelector : DataTemplateSelector
    {
        /// <summary>
        /// テンプレートセレクター
        /// </summary>
        /// <param name="item">itemTree</param>
        /// <param name="container">基点</param>
        /// <returns></returns>
        /// <exception cref="ArgumentException">テンプレートを決定できませんでした。</exception>
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            var element = container as FrameworkElement;
            var deviceItem = item as MultiMonitorItem;

            // Both casts use "as", so a container that is not a FrameworkElement and an item that
            // is not a MultiMonitorItem both end up here.
            if (element == null || deviceItem == null)
            {
                throw new ArgumentException($"{nameof(element)}か{nameof(deviceItem)}がnullです。");
            }

            var dataTemplateKey = string.Empty;
            var device = deviceItem.ConetDevice;

            if (device != null)
            {
                // HGController is checked before HLGController, so a device that is both gets the
                // HG template.
                if (device is HGController hg)
                {
                    dataTemplateKey = "HGDataTemplate";
                }
                else if (device is HLGController hlg)
                {
                    dataTemplateKey = "HLGDataTemplate";
                }
                else
                {
                    throw new ArgumentException("DeviceTreeItemTypesが不正です。");
                }
            }
            else
            {
                // A null ConetDevice is rejected with the same message as an unknown device type.
                throw new ArgumentException("DeviceTreeItemTypesが不正です。");
            }

            // FindResource throws when the key cannot be found, and the "as" cast gives null if
            // the resource is not a DataTemplate.
            return element.FindResource(dataTemplateKey) as DataTemplate;
        }
    }
}
