// Stand-in for the AvalonDock docking library: writes a layout as XML and reads it back. Windows
// are stored by ContentId (no content); on reading, LayoutSerializationCallback is raised for each
// one so the caller can supply its content again.
using System;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Linq;

namespace Xceed.Wpf.AvalonDock.Layout.Serialization
{
    public class LayoutSerializationCallbackEventArgs : CancelEventArgs
    {
        public LayoutSerializationCallbackEventArgs(LayoutContent model, object content)
        {
            Model = model;
            Content = content;
        }

        public LayoutContent Model { get; }

        public object Content { get; set; }
    }

    // Format:
    // <LayoutRoot>
    //   <RootPanel> LayoutPanel | LayoutAnchorablePaneGroup | LayoutAnchorablePane ... </RootPanel>
    //   <FloatingWindows> <LayoutFloatingWindow> <LayoutAnchorablePane> ... </FloatingWindows>
    //   <Hidden> <LayoutAnchorable .../> ... </Hidden>
    // </LayoutRoot>
    // with <LayoutAnchorable ContentId="..." Title="..." IsSelected=".." CanClose=".." CanAutoHide=".."
    // FloatingLeft=".." FloatingTop=".." FloatingWidth=".." FloatingHeight=".."/> inside each pane.
    public class XmlLayoutSerializer
    {
        private readonly LayoutRoot layout;

        public XmlLayoutSerializer(DockingManager manager)
        {
            layout = manager.Layout;
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(TextWriter writer)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter xml = XmlWriter.Create(writer, settings))
            {
                xml.WriteStartDocument();
                xml.WriteStartElement("LayoutRoot");
                WritePanel(xml, "RootPanel", layout.RootPanel);
                xml.WriteStartElement("FloatingWindows");
                foreach (LayoutFloatingWindow window in layout.FloatingWindows)
                {
                    xml.WriteStartElement("LayoutFloatingWindow");
                    WritePane(xml, window.Pane);
                    xml.WriteEndElement();
                }
                xml.WriteEndElement();
                xml.WriteStartElement("Hidden");
                foreach (LayoutAnchorable anchorable in layout.Hidden)
                    WriteAnchorable(xml, anchorable);
                xml.WriteEndElement();
                xml.WriteEndElement();
                xml.WriteEndDocument();
            }
        }

        private static void WritePanel(XmlWriter xml, string name, LayoutPanel panel)
        {
            xml.WriteStartElement(name);
            foreach (ILayoutPanelElement child in panel.Children)
            {
                if (child is LayoutPanel)
                    WritePanel(xml, "LayoutPanel", (LayoutPanel)child);
                else if (child is LayoutAnchorablePaneGroup)
                {
                    xml.WriteStartElement("LayoutAnchorablePaneGroup");
                    foreach (LayoutAnchorablePane pane in ((LayoutAnchorablePaneGroup)child).Children)
                        WritePane(xml, pane);
                    xml.WriteEndElement();
                }
                else if (child is LayoutAnchorablePane)
                    WritePane(xml, (LayoutAnchorablePane)child);
            }
            xml.WriteEndElement();
        }

        private static void WritePane(XmlWriter xml, LayoutAnchorablePane pane)
        {
            xml.WriteStartElement("LayoutAnchorablePane");
            foreach (LayoutAnchorable anchorable in pane.Children)
                WriteAnchorable(xml, anchorable);
            xml.WriteEndElement();
        }

        private static void WriteAnchorable(XmlWriter xml, LayoutAnchorable anchorable)
        {
            xml.WriteStartElement("LayoutAnchorable");
            if (anchorable.ContentId != null) xml.WriteAttributeString("ContentId", anchorable.ContentId);
            if (anchorable.Title != null) xml.WriteAttributeString("Title", anchorable.Title);
            xml.WriteAttributeString("IsSelected", anchorable.IsSelected.ToString());
            xml.WriteAttributeString("CanClose", anchorable.CanClose.ToString());
            xml.WriteAttributeString("CanAutoHide", anchorable.CanAutoHide.ToString());
            xml.WriteAttributeString("FloatingLeft", anchorable.FloatingLeft.ToString("R", CultureInfo.InvariantCulture));
            xml.WriteAttributeString("FloatingTop", anchorable.FloatingTop.ToString("R", CultureInfo.InvariantCulture));
            xml.WriteAttributeString("FloatingWidth", anchorable.FloatingWidth.ToString("R", CultureInfo.InvariantCulture));
            xml.WriteAttributeString("FloatingHeight", anchorable.FloatingHeight.ToString("R", CultureInfo.InvariantCulture));
            xml.WriteEndElement();
        }

        // Replaces the layout with the one read, then raises LayoutSerializationCallback for each
        // window (in layout order) while it already sits in the layout. The window gets args.Content;
        // a cancelled one is taken out again.
        public void Deserialize(TextReader reader)
        {
            XElement root = XDocument.Load(reader).Root;

            // The existing LayoutRoot is emptied and refilled in this stub, unlike AvalonDock,
            // which reads a new LayoutRoot and then assigns it to the manager's Layout.
            layout.RootPanel.Children.Clear();
            layout.FloatingWindows.Clear();
            layout.Hidden.Clear();

            XElement rootPanel = root.Element("RootPanel");
            if (rootPanel != null) ReadPanel(rootPanel, layout.RootPanel);

            XElement floatingWindows = root.Element("FloatingWindows");
            if (floatingWindows != null)
            {
                foreach (XElement element in floatingWindows.Elements("LayoutFloatingWindow"))
                {
                    LayoutFloatingWindow window = new LayoutFloatingWindow();
                    XElement pane = element.Element("LayoutAnchorablePane");
                    if (pane != null) ReadPane(pane, window.Pane);
                    if (window.Pane.Children.Count > 0) layout.FloatingWindows.Add(window);
                }
            }

            XElement hidden = root.Element("Hidden");
            if (hidden != null)
                foreach (XElement element in hidden.Elements("LayoutAnchorable"))
                    layout.Hidden.Add(ReadAnchorable(element));

            foreach (LayoutAnchorable anchorable in layout.Anchorables())
            {
                // Content always starts as null in this stub, unlike AvalonDock, which first
                // offers the content of the window with the same ContentId from the layout being
                // replaced. Without a handler, that content is reused there, but set to null here.
                LayoutSerializationCallbackEventArgs args = new LayoutSerializationCallbackEventArgs(anchorable, null);
                if (LayoutSerializationCallback != null) LayoutSerializationCallback(this, args);
                if (args.Cancel) anchorable.RemoveFromParent();
                else anchorable.Content = args.Content;
            }
        }

        private static void ReadPanel(XElement element, LayoutPanel panel)
        {
            foreach (XElement child in element.Elements())
            {
                if (child.Name == "LayoutPanel")
                {
                    LayoutPanel inner = new LayoutPanel();
                    ReadPanel(child, inner);
                    if (inner.Children.Count > 0) panel.Children.Add(inner);
                }
                else if (child.Name == "LayoutAnchorablePaneGroup")
                {
                    LayoutAnchorablePaneGroup group = new LayoutAnchorablePaneGroup();
                    foreach (XElement paneElement in child.Elements("LayoutAnchorablePane"))
                    {
                        LayoutAnchorablePane pane = new LayoutAnchorablePane();
                        ReadPane(paneElement, pane);
                        if (pane.Children.Count > 0) group.Children.Add(pane);
                    }
                    if (group.Children.Count > 0) panel.Children.Add(group);
                }
                else if (child.Name == "LayoutAnchorablePane")
                {
                    LayoutAnchorablePane pane = new LayoutAnchorablePane();
                    ReadPane(child, pane);
                    if (pane.Children.Count > 0) panel.Children.Add(pane);
                }
            }
        }

        private static void ReadPane(XElement element, LayoutAnchorablePane pane)
        {
            LayoutAnchorable selected = null;
            foreach (XElement child in element.Elements("LayoutAnchorable"))
            {
                LayoutAnchorable anchorable = ReadAnchorable(child);
                pane.Children.Add(anchorable);
                if (ReadBool(child, "IsSelected", false)) selected = anchorable;
            }
            if (selected != null) pane.Select(selected);
        }

        private static LayoutAnchorable ReadAnchorable(XElement element)
        {
            LayoutAnchorable anchorable = new LayoutAnchorable();
            anchorable.ContentId = (string)element.Attribute("ContentId");
            anchorable.Title = (string)element.Attribute("Title");
            anchorable.CanClose = ReadBool(element, "CanClose", true);
            anchorable.CanAutoHide = ReadBool(element, "CanAutoHide", false);
            anchorable.FloatingLeft = ReadDouble(element, "FloatingLeft");
            anchorable.FloatingTop = ReadDouble(element, "FloatingTop");
            anchorable.FloatingWidth = ReadDouble(element, "FloatingWidth");
            anchorable.FloatingHeight = ReadDouble(element, "FloatingHeight");
            return anchorable;
        }

        private static bool ReadBool(XElement element, string name, bool fallback)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? fallback : bool.Parse(attribute.Value);
        }

        private static double ReadDouble(XElement element, string name)
        {
            XAttribute attribute = element.Attribute(name);
            return attribute == null ? 0 : double.Parse(attribute.Value, CultureInfo.InvariantCulture);
        }
    }
}
