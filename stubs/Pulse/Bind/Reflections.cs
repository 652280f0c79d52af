// Stands in for the descriptor holders ("...Reflection" classes) of the descriptor files that the
// program's bind folder imports or looks its messages up in, but doesn't hold; a plain stand-in
// written from this program's callers. Each gives the file BindSchema builds.
using Google.Protobuf.Reflection;

namespace pulse.cdm.bind
{
    public static class EnumsReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Enums.proto");
    }

    public static class PropertiesReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Properties.proto");
    }

    public static class SubstanceReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Substance.proto");
    }

    public static class SubstanceQuantityReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/SubstanceQuantity.proto");
    }

    public static class PatientNutritionReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/PatientNutrition.proto");
    }

    public static class PhysiologyReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Physiology.proto");
    }

    public static class CompartmentReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Compartment.proto");
    }

    public static class PatientActionsReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/PatientActions.proto");
    }

    public static class EngineReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/Engine.proto");
    }

    public static class ECMOReflection
    {
        public static FileDescriptor Descriptor => BindSchema.File("pulse/cdm/bind/ECMO.proto");
    }
}

namespace pulse.engine.bind
{
    public static class PhysiologyReflection
    {
        public static FileDescriptor Descriptor => pulse.cdm.bind.BindSchema.File("pulse/engine/bind/Physiology.proto");
    }
}
