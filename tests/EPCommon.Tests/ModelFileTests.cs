/*
 * Saves a collection of two UI models as XML with ObjectSerializer and loads it back. It checks
 * that Rreconstruction under a new collection name restores the full names, and that both the
 * values set before saving and the defaults of a new model survive. Cloning is then checked
 * against a loaded model.
 */
using EPCommon.Model;
using EPCommon.Model.Scripts;
using EPInterface.Datas;
using Torrozo.Core.Util;
using Xunit;

namespace EPCommon.Tests
{
    public class ModelFileTests
    {
        [Fact]
        public void CollectionSavedAsXmlLoadsBackWithItsModels()
        {
            var models = new ScriptModelDefineCollection { Name = "Recipe" };
            for (int i = 1; i <= 2; i++)
            {
                // Each model is built with the collection as its owner and with values scaled by
                // i, so the second model shows 2000, 402 and 1.0 after loading.
                var model = new UIScriptModelDefine(models) { Name = "M" + i };
                model.Param.DelayTime = 1000 * i;
                model.Regions[0].WaveMin = (ushort)(400 + i);
                model.Formulas[0].AlgorithmType = AlgorithmType.ALG_RANGE_IN;
                model.Formulas[0].Endpoint.Threshold = 0.5 * i;
                model.Variants.Add(new Variant { Name = "V", InitValue = i.ToString() });
                models.Models.Add(model);
            }

            string xml = ObjectSerializer.SerializeObjectToXml(models);
            var loaded = (ScriptModelDefineCollection)ObjectSerializer.DeserializeObjectFromXml(xml, typeof(ScriptModelDefineCollection));
            loaded.Name = "Loaded";
            // After Rreconstruction, the full name follows the renamed collection: Loaded.M2.
            loaded.Rreconstruction(null);

            Assert.Equal(2, loaded.Models.Count);
            var second = loaded.Models[1];
            Assert.Equal("Loaded.M2", second.FullName);
            Assert.Equal(2000, second.Param.DelayTime);
            Assert.Equal(402, second.Regions[0].WaveMin);
            // R1 and the EndPoint sequence are not set above; they are the defaults of a new
            // model.
            Assert.Equal("R1", second.Formulas[0].Expression);
            Assert.Equal(AlgorithmType.ALG_RANGE_IN, second.Formulas[0].AlgorithmType);
            Assert.Equal(1.0, second.Formulas[0].Endpoint.Threshold);
            Assert.Equal(SequenceType.EQU, second.Sequences[1].Type);
            Assert.Equal("EndPoint = true", second.Sequences[1].Content);
            Assert.Equal("2", second.Variants[0].InitValue);

            var clone = second.Clone();
            Assert.NotEqual(second.Uid, clone.Uid);
            Assert.Same(loaded, clone.Parent);
            // The clone gets a new Uid yet serializes to the same XML, so Uid does not appear in
            // the XML output.
            Assert.Equal(ObjectSerializer.SerializeObjectToXml(second), ObjectSerializer.SerializeObjectToXml(clone));
        }
    }
}
