using System;
using System.Linq;
using Plugin.LocalNotification;
using StandIn;
using Xamarin.Forms;
using Xunit;

namespace NormeDor.Tests
{
    public class ToolsTests : AppTest
    {
        public ToolsTests(ServerFixture server) : base(server) { }

        T El<T>(string text) where T : Element => Phone.Ui(() => Screen.Collect(Phone.CurrentPage).First(x => x.Element is T && x.Text.Contains(text)).Element as T);
        string Text(string name) => Phone.Ui(() => Phone.Find<Label>(name).Text);

        [Fact]
        public void ImcComputesValueAndClass()
        {
            Launch("//imc");
            Phone.Type(Phone.Find<Entry>("txtAltezza"), "175");
            Phone.Type(Phone.Find<Entry>("txtPeso"), "70");
            Phone.Tap(El<Button>("Calcola"));
            Assert.Equal("IMC: 22.86", Text("risultatoIMC"));
            Assert.Equal("Regolare", Text("classificazioneIMC"));
            Phone.Type(Phone.Find<Entry>("txtAltezza"), "163");
            Phone.Type(Phone.Find<Entry>("txtPeso"), "93");
            Phone.Tap(El<Button>("Calcola"));
            Assert.Equal("Obesità di I classe (moderata)", Text("classificazioneIMC"));
        }

        [Fact]
        public void ImcRejectsLettersClampsAndAsksForMissingValues()
        {
            Launch("//imc");
            var height = Phone.Find<Entry>("txtAltezza");
            Phone.Type(height, "1a");
            Assert.True(Toasted("Sono ammessi solo numeri"));
            Assert.Equal("", height.Text);
            Phone.Tap(El<Button>("Calcola"));
            Assert.True(Toasted("Valore dell'altezza mancante!"));
            Phone.Type(height, "250");
            Assert.Equal("210", height.Text);
            Phone.Tap(El<Button>("Calcola"));
            Assert.True(Toasted("Valore del peso mancante!"));
        }

        [Fact]
        public void GrupSanShowsDonorsAndRecipientsOfEachGroup()
        {
            var table = new[]
            {
                "A Positivo|a_p ab_p|a_p a_n z_p z_n", "A Negativo|a_p a_n ab_p ab_n|a_n z_n",
                "B Positivo|b_p ab_p|b_p b_n z_p z_n", "B Negativo|b_p b_n ab_p ab_n|b_n z_n",
                "AB Positivo|ab_p|a_p a_n b_p b_n ab_p ab_n z_p z_n", "AB Negativo|ab_p ab_n|a_n b_n ab_n z_n",
                "0 Positivo|a_p b_p ab_p z_p|z_p z_n", "0 Negativo|a_p a_n b_p b_n ab_p ab_n z_p z_n|z_n",
            };
            Launch("//grupsan");
            string Icons(string grid) => Phone.Ui(() => string.Join(" ", Phone.Find<Grid>(grid).Children.OfType<Image>().Select(i => Screen.IconName(i.Source).Replace("ic_blood_", ""))));
            foreach (var row in table.Select(r => r.Split('|')))
            {
                var choice = row[0].Split(' ');
                Phone.Pick(Phone.Find<Picker>("PickerGrupSan"), choice[0]);
                Phone.Pick(Phone.Find<Picker>("PickerFattRh"), choice[1]);
                Assert.Equal(row[1], Icons("GridDonA"));
                Assert.Equal(row[2], Icons("GridRicDa"));
            }
        }

        [Fact]
        public void RemindersAreKeptNotifiedListedAfterRestartAndDeleted()
        {
            var data = ServerFixture.TempFolder("normedor-phone-");
            Phone = PhoneApi.Launch("//reminder", User, data);
            Phone.Tap(El<Button>("Aggiungi promemoria"));
            Assert.True(Toasted("Inserire il titolo del nuovo promemoria"));
            Phone.Type(Phone.Find<Entry>("MessageEntry"), "Pillola");
            Phone.Set(Phone.Find<TimePicker>("ReminderTimePicker"), "23:59");
            Phone.Tap(El<Button>("Aggiungi promemoria"));
            Phone.Type(Phone.Find<Entry>("MessageEntry"), "Visita");
            Phone.Set(Phone.Find<TimePicker>("ReminderTimePicker"), DateTime.Now.AddSeconds(2).TimeOfDay.ToString(@"hh\:mm\:ss"));
            Phone.Tap(El<Button>("Aggiungi promemoria"));
            Assert.Contains(NotificationCenter.Pending, r => r.Description == "Pillola");
            Assert.True(Phone.WaitUntil(() => Phone.Shown.Any(s => s.Kind == "notification" && s.Text.EndsWith(": Visita"))));

            Phone.Dispose();
            Phone = PhoneApi.Launch("//reminder", User, data);
            Assert.Contains(NotificationCenter.Pending, r => r.Description == "Pillola");
            Assert.Contains("'Pillola", Phone.Text());
            Assert.Contains("'Visita", Phone.Text());
            Phone.Tap(El<MenuItem>("Elimina"));
            Assert.Contains(User.Asked, a => a.Prompt.Contains("cancellare il promemoria 'Pillola'"));
            Assert.DoesNotContain("'Pillola", Phone.Text());
            Assert.Contains("'Visita", Phone.Text());
            Assert.DoesNotContain(NotificationCenter.Pending, r => r.Description == "Pillola");
            Phone.Dispose();
            Phone = PhoneApi.Launch("//imc", User, data);
            Assert.DoesNotContain(NotificationCenter.Pending, r => r.Description == "Pillola");
        }
    }
}
