/*
 * Plain holder of doctor data with no logic; DoctorInfo and Tablet stay null until assigned.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Plugin.Connectivity;
using Xamarin.Essentials;
using Xamarin.Forms;
using NormeDor.Models;

namespace NormeDor.Services
{
    public class DoctorService
    {
        /// <summary>
        /// Starts empty, not null, so items can be added at once.
        /// </summary>
        public List<MedicalTestPackage> MedTestsList { get; set; } = new List<MedicalTestPackage>();
        public Doctor DoctorInfo { get; set; }
        public Pillow Tablet { get; set; }

        public DoctorService() { }
    }
}
