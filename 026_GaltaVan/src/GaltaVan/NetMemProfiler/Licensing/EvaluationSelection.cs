/*
 * Choice between evaluating one of three editions and entering a registration key.
 */
namespace GaltaVan.NetMemProfiler.Licensing
{
    public enum EvaluationSelection
    {
        EvaluateEnterprise = 0,

        EvaluateProfessional = 1,

        EvaluateStandard = 2,

        EnterRegistrationKey = 3        
    }
}
