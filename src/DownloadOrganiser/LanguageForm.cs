using System;
using System.Windows.Forms;
using System.Xml;

namespace DownloadOrganiser
{
	/// <summary>
	/// A dialog whose texts come from the language file, as Gui&lt;ClassName&gt; elements: id
	/// indexes the form's Controls (child its Controls in turn), and id -1 is the window title.
	/// </summary>
	public class LanguageForm : Form
	{
		public void loadLanguage(string langFile)
		{
			for(int n=0;n<this.Controls.Count;n++)
			{
				System.Console.WriteLine(n + " " + this.Controls[n].Text);
				if(this.Controls[n].HasChildren)
				{
					for(int m=0;m<this.Controls[n].Controls.Count;m++)
					{
						System.Console.WriteLine("  " + m + " " + this.Controls[n].Controls[m].Text);
					}
				}
			}
			
			XmlTextReader reader = new XmlTextReader (Application.StartupPath + "\\Languages\\"+langFile);
			reader.XmlResolver = null;
			while(reader.Read())
			{
				reader.MoveToElement();
				if(reader.NodeType.ToString()=="Element")
				{
					if(reader.Name == "Gui" + this.GetType().Name)
					{
						int id = Convert.ToInt32(reader.GetAttribute("id"));
						int child = Convert.ToInt32(reader.GetAttribute("child"));

						if(id > -1 && id < 99)
						{
							if(child == -1)
							{
								this.Controls[id].Text = reader.ReadInnerXml();
							}
							else
							{
								this.Controls[id].Controls[child].Text = reader.ReadInnerXml();
							}
						}

						if(id == -1 && child == -1)
						{
							this.Text = reader.ReadInnerXml();
						}
					}
				}
			}
			reader.Close();
		}
	}
}
