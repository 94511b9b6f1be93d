namespace NormeDor.Models
{
    public class MedicalTestPackage { }

    public class Doctor { }

    public class Pillow { }
}
