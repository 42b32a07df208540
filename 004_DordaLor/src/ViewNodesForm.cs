/*
 * Shows a nodes file as a tree. The tree and a Close button are built in code, then each td:client
 * under td:nodes of the document's last child becomes a numbered top node, with its element
 * children listed as name and text, and everything is expanded.
 */
using System;
using System.Windows.Forms;
using System.Xml;

namespace DordaLor
{
    /// <summary>
    /// Shows the td:client entries of a nodes file, each with its child elements and their text.
    /// </summary>
    public class ViewNodesForm : Form
    {
        private TreeView nodes_tree;
        private Button close_button;

        public ViewNodesForm(string file, string version)
        {
            nodes_tree = new TreeView();
            nodes_tree.Name = "nodes_tree";
            nodes_tree.Dock = DockStyle.Fill;
            close_button = new Button();
            close_button.Name = "close_button";
            close_button.Text = "Close";
            close_button.Dock = DockStyle.Bottom;
            close_button.DialogResult = DialogResult.Cancel;
            CancelButton = close_button;
            // Fill is added before Bottom because docking lays out the last-added control first,
            // so the button keeps its strip.
            Controls.Add(nodes_tree);
            Controls.Add(close_button);
            ClientSize = new System.Drawing.Size(420, 360);
            Text = "oblazo Model " + version + " Nodes - " + file;

            var mod_file = new XmlDocument();
            // With no resolver, Load fetches no external DTD or entity that the file refers to.
            mod_file.XmlResolver = null;
            mod_file.Load(file);
            XmlNamespaceManager nsmgr = new XmlNamespaceManager(mod_file.NameTable);
            nsmgr.AddNamespace("td", "http://www.oblazo.com/schema/xml12d-10.0");
            foreach (XmlNode client in mod_file.LastChild.SelectNodes("td:nodes/td:client", nsmgr))
            {
                // Count is read before Add, so the third client is labelled "client 3".
                TreeNode entry = nodes_tree.Nodes.Add(client.LocalName + " " + (nodes_tree.Nodes.Count + 1));
                foreach (XmlNode child in client.ChildNodes)
                {
                    if (child.NodeType == XmlNodeType.Element)
                    {
                        entry.Nodes.Add(child.LocalName + ": " + child.InnerText);
                    }
                }
            }
            nodes_tree.ExpandAll();
        }
    }
}
