/*
 * Wraps one row of the product list in a UserControl: an install offer, an update offer for an
 * already installed product, or a license entry. Each constructor fills the matching designer
 * control and takes its MainGrid as its own content. It also records every Label found directly in
 * that grid or one StackPanel deep, so SetColor can later recolor the whole row when the list
 * selection changes.
 */
using System;
using System.Collections.Generic;
using InstInterface;
using SupportLib;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;
using InstHostWpf.Containers;

namespace InstHostWpf.Forms
{
    public class ListItemsContainer : UserControl
    {
        public ItemType Type { get; }
        public ProductDescription Product { get; }
        public SaleHardwareAccessibility License { get; }
        public HardwareDescription Hardware { get; }
        Grid grid;
        /// <summary>
        /// Labels gathered once by the constructor; SetColor walks only this list, so labels nested
        /// deeper than one StackPanel are never recolored.
        /// </summary>
        List<Label> labels;
        /// <summary>
        /// Brushes read from the update control's resources; only the Update branch assigns them,
        /// so install and license rows keep null here.
        /// </summary>
        Brush normal;
        Brush selected;
        /// <summary>
        /// type is expected to be Install or Update; with any other value neither branch runs, grid
        /// stays null and the label scan below fails. newVersion only appears in update captions.
        /// </summary>
        public ListItemsContainer(ItemType type, ProductDescription product, string newVersion = "1.0.0.0")
        {            
            labels = new List<Label>();
            this.Type = type;
            this.Product = product;
            if (Type == ItemType.Install)
            {
                InstallGrid installGrid = new InstallGrid();
                // Margin is zeroed and the row height copied from the grid, so the row takes
                // exactly the grid's designed height inside the list.
                installGrid.MainGrid.Margin = new Thickness();
                this.Height = installGrid.MainGrid.Height;
                installGrid.ProductName.Content = Product.Name + " (" + Product.Locale + ",版本 " + Product.Version + ")";
                this.grid = installGrid.MainGrid;
            }
            if (Type == ItemType.Update)
            {
                UpdateControl updateControl = new UpdateControl();
                normal = updateControl.Resources["NormalColor"] as Brush;
                selected = updateControl.Resources["SelectedColor"] as Brush;
                updateControl.MainGrid.Margin = new Thickness();
                this.Height = updateControl.MainGrid.Height;
                updateControl.ProductName.Content = String.Format("{0} ({1}, 版本 {2}) 到版本 {3}", Product.Name, Product.Locale, Product.Version, newVersion);
                updateControl.ProductPath.Content = product.InstallDir;
                this.grid = updateControl.MainGrid;
            }
            // Collects labels for SetColor: direct Label children plus the Label children of any
            // direct StackPanel.
            foreach (Object o in this.grid.Children)
            {
                Label label = o as Label;
                if (label != null)
                {                    
                    labels.Add(label);
                }
                StackPanel panel = o as StackPanel;
                if (panel != null)
                {
                    foreach (Object ob in panel.Children)
                    {
                        Label panelLabel = ob as Label;
                        if (panelLabel != null)
                        {
                            labels.Add(panelLabel);
                        }
                    }
                }
            }
            this.Content = this.grid;
        }
        /// <summary>
        /// License rows use the same label scan; their caption is the license object's ToString
        /// text.
        /// </summary>
        public ListItemsContainer(SaleHardwareAccessibility license)
        {            
            labels = new List<Label>();
            this.Type = ItemType.License;
            this.License = license;
            LicenseGrid licenseGrid = new LicenseGrid();
            licenseGrid.MainGrid.Margin = new Thickness();
            this.Height = licenseGrid.MainGrid.Height;
            licenseGrid.LicenseLabel.Content = license.ToString();
            this.grid = licenseGrid.MainGrid;
            foreach (Object o in this.grid.Children)
            {
                Label label = o as Label;
                if (label != null)
                {
                    labels.Add(label);
                }
                StackPanel panel = o as StackPanel;
                if (panel != null)
                {
                    foreach (Object ob in panel.Children)
                    {
                        Label panelLabel = ob as Label;
                        if (panelLabel != null)
                        {
                            labels.Add(panelLabel);
                        }
                    }
                }
            }
            this.Content = this.grid;
        }
        /// <summary>
        /// Labels named ProductPath take the stored selected or normal brush depending on
        /// selection, and every other label takes brush. ProductsPage calls this with White and
        /// true for a newly selected row and with Black and false for a deselected one.
        /// </summary>
        public void SetColor(Brush brush, bool selection = false)
        {
            foreach (Label label in labels)
            {
                if (label.Name == "ProductPath")
                {
                    if (selection)
                    {
                        label.Foreground = selected;
                    }
                    else
                    {
                        label.Foreground = normal;
                    }                                         
                }
                else
                {
                    label.Foreground = brush;
                }
            }
        }
    }
}
