using System.Collections.Generic;
using System.Linq;

namespace Fenleno.DocumentAi;

// The label-list form of BuildJsonSchemaClassify that the Foundry IML classifier calls with its
// configured class labels.
public partial class AiInputTermSchemaBuilder
{
    /// <summary>
    /// Same schema as the example-document form, built from the labels themselves.
    /// </summary>
    public static string BuildJsonSchemaClassify(IEnumerable<string> classLabels)
    {
        return BuildJsonSchemaClassify(classLabels?.Select(label => new AiDocument(new byte[0], string.Empty, string.Empty, classLabel: label)));
    }
}
