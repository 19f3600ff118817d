using System;
using System.Windows.Forms;

namespace DfManager
{
	/// <summary>
	/// Ekran wyszukiwania automatycznego: postęp skanowania portów i lista znalezionych urządzeń.
	/// Skanowanie rusza, gdy ekran zostanie załadowany (OnEkranZaladowany).
	/// </summary>
	public class EkranInstalacjiAutomatycznejView : EkranKreatoraView
	{
		public event EventHandler OnEkranZaladowany;
		public event EventHandler OnDalej;
		public event EventHandler OnPrzerwij;

		private readonly ProgressBar postep;
		private readonly ListBox znalezione;
		private readonly Button dalej;
		private readonly Button przerwij;

		public int WartoscPostepu
		{
			get { return postep.Value; }
			set { postep.Value = value; }
		}

		public EkranInstalacjiAutomatycznejView() : base("Wyszukiwanie urządzeń")
		{
			DodajDoTresci(new Label { Text = "Każdy port szeregowy jest sprawdzany z każdym sterownikiem i ustawieniem portu.", Height = 30 });
			postep = DodajDoTresci(new ProgressBar { Name = "postep", Height = 24 });
			DodajDoTresci(new Label { Text = "Znalezione urządzenia:", Height = 30, TextAlign = System.Drawing.ContentAlignment.BottomLeft });
			znalezione = DodajDoTresci(new ListBox { Name = "znalezione", Height = 200 });
			przerwij = DodajPrzycisk("przerwij", "Przerwij", (s, e) => { przerwij.Enabled = false; OnPrzerwij?.Invoke(this, e); });
			dalej = DodajPrzycisk("dalej", "Dalej >", (s, e) => OnDalej?.Invoke(this, e));
		}

		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			OnEkranZaladowany?.Invoke(this, e);
		}

		/// <summary>
		/// Na koniec skanowania kontroler sam przechodzi do następnego ekranu, więc Dalej zostaje
		/// wyłączone do tego czasu.
		/// </summary>
		public void RozpoczetoSkanowanie()
		{
			znalezione.Items.Clear();
			postep.Value = 0;
			dalej.Enabled = false;
			przerwij.Enabled = true;
		}

		public void DodajDoListyZnalezionych(string opis)
		{
			znalezione.Items.Add(opis);
		}
	}
}
