// Stand-in for the DLToolkit.Forms.Controls.FlowListView package (no registry here serves it): a
// ListView whose FlowItemsSource is laid out FlowColumnCount items to a row, each item made from
// FlowColumnTemplate; tapping an item raises FlowItemTapped with it. Set through ItemsSource and
// ItemTemplate it is the plain ListView it derives from.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace DLToolkit.Forms.Controls
{
    public enum FlowColumnExpand { None, First, Last, Proportional, ProportionalFirst, ProportionalLast, Both }

    public class FlowListView : ListView
    {
        IList flowItems;
        int columnCount = 1;

        public event EventHandler<ItemTappedEventArgs> FlowItemTapped;

        public DataTemplate FlowColumnTemplate { get; set; }
        public Color FlowRowBackgroundColor { get; set; }
        public FlowColumnExpand FlowColumnExpand { get; set; }
        public bool FlowUseAbsoluteLayoutInternally { get; set; }

        public int FlowColumnCount
        {
            get => columnCount;
            set { columnCount = value; LayOut(); }
        }

        public IList FlowItemsSource
        {
            get => flowItems;
            set { flowItems = value; LayOut(); }
        }

        void LayOut()
        {
            if (flowItems == null)
                return;
            var items = flowItems.Cast<object>().ToList();
            var rows = new List<List<object>>();
            for (int i = 0; i < items.Count; i += columnCount)
                rows.Add(items.Skip(i).Take(columnCount).ToList());
            ItemTemplate = new DataTemplate(() => new ViewCell { View = new FlowRow(this) });
            ItemsSource = rows;
        }

        /// <summary>One row: a column for each of its items, made from FlowColumnTemplate.</summary>
        public class FlowRow : Grid
        {
            readonly FlowListView list;

            public FlowRow(FlowListView list)
            {
                this.list = list;
                BackgroundColor = list.FlowRowBackgroundColor;
            }

            protected override void OnBindingContextChanged()
            {
                base.OnBindingContextChanged();
                Children.Clear();
                if (!(BindingContext is List<object> row))
                    return;
                for (int column = 0; column < row.Count; column++)
                {
                    var item = row[column];
                    var view = (View)list.FlowColumnTemplate.CreateContent();
                    view.BindingContext = item;
                    var tap = new TapGestureRecognizer();
                    tap.Tapped += (sender, e) => list.FlowItemTapped?.Invoke(list, new ItemTappedEventArgs(row, item, list.flowItems.IndexOf(item)));
                    view.GestureRecognizers.Add(tap);
                    Children.Add(view, column, 0);
                }
            }
        }
    }
}
