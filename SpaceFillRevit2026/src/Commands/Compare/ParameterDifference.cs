namespace SpaceFillRevit2026.Commands.Compare
{
    /// <summary>
    /// One row of the Parameter Diff tab: a parameter's value on each of the two elements.
    /// </summary>
    public class ParameterDifference
    {
        public string ParameterName { get; }

        public string ParameterType { get; }

        public string Value1 { get; }

        public string Value2 { get; }

        public bool IsTypeParameter { get; }

        public bool IsDifferent => Value1 != Value2;

        public ParameterDifference(string parameterName, string parameterType, string value1, string value2, bool isTypeParameter)
        {
            ParameterName = parameterName;
            ParameterType = parameterType;
            Value1 = value1;
            Value2 = value2;
            IsTypeParameter = isTypeParameter;
        }
    }
}
