/*
 * Builds and registers two items: their ItemDefs, a pickup model for each built in code, an
 * equal-weight drop table holding only these two, and English and Spanish text. Init creates the
 * ItemDefs first because the drop table entries and each item's own Init refer to them. After
 * that, every inventory change on any body re-sizes the two per-body behaviours to the current
 * copy counts. That is how stack levels reach MyobokuScrollItem.Behavior and
 * ChakraCannonItem.Behavior. The token keys built in CreateItem and written in AddTokens share the
 * TOKEN prefix and have to match.
 */
using KizunaMod.Ichiraku;
using NarutoSageMod.Modules;
using RoR2;
using R2API;
using UnityEngine;
using Language = NarutoSageMod.Modules.Language;

namespace NarutoSageMod.Survivors.NarutoSage.Items
{
    // The two Rival items, stackable. Stack behaviour lives on the body (added as item behaviours).
    public static class SageItems
    {
        /// <summary>
        /// Every item token is this prefix plus the item key and a suffix, e.g. SCROLL plus _NAME;
        /// AddTokens builds the same keys by hand.
        /// </summary>
        public const string TOKEN = "QUANENIA_NARUTOSAGE_ITEM_";
        public static ItemDef scroll, cannon;
        /// <summary>
        /// Holds only the scroll and the cannon, and its drops are never swapped for another
        /// pickup.
        /// </summary>
        public static ExplicitPickupDropTable dropTable;

        public static void Init(AssetBundle bundle)
        {
            // Both items are tagged Damage, and AIBlacklist keeps them out of AI inventories.
            scroll = CreateItem("NarutoSageMyobokuScroll", "SCROLL",
                bundle.LoadAsset<Sprite>("texNarutoSageItemScrollIcon"), ScrollPickup(),
                ItemTag.Damage, ItemTag.AIBlacklist);
            cannon = CreateItem("NarutoSageChakraCannon", "CANNON",
                bundle.LoadAsset<Sprite>("texNarutoSageItemCannonIcon"), CannonPickup(),
                ItemTag.Damage, ItemTag.AIBlacklist);

            // Runs after both ItemDefs exist, since the scroll's damage hook reads
            // SageItems.scroll on every qualifying hit.
            MyobokuScrollItem.Init(bundle);
            ChakraCannonItem.Init(bundle);

            dropTable = ScriptableObject.CreateInstance<ExplicitPickupDropTable>();
            dropTable.name = "dtNarutoSageRival";
            // Created in code rather than loaded, so it is flagged to survive unused-asset
            // unloading.
            dropTable.hideFlags = HideFlags.DontUnloadUnusedAsset;
            dropTable.canDropBeReplaced = false;
            // Equal weights of 1 give each item a one-in-two chance per roll.
            dropTable.pickupEntries = new[]
            {
                new ExplicitPickupDropTable.PickupDefEntry { pickupDef = scroll, pickupWeight = 1f },
                new ExplicitPickupDropTable.PickupDefEntry { pickupDef = cannon, pickupWeight = 1f }
            };

            // Stack behaviours are (re)attached whenever a body's inventory changes - which covers
            // spawn, picking up new copies mid-stage, and respawn.
            CharacterBody.onBodyInventoryChangedGlobal += OnInventoryChanged;
            AddTokens();
        }

        private static void OnInventoryChanged(CharacterBody body)
        {
            if (!body || !body.inventory) return;
            // The effective count is read afresh on every change, so the behaviour's stack follows
            // copies gained or lost.
            body.AddItemBehavior<MyobokuScrollItem.Behavior>(body.inventory.GetItemCountEffective(scroll));
            body.AddItemBehavior<ChakraCannonItem.Behavior>(body.inventory.GetItemCountEffective(cannon));
        }

        private static ItemDef CreateItem(string name, string token, Sprite icon, GameObject model,
            params ItemTag[] tags)
        {
            var item = ScriptableObject.CreateInstance<ItemDef>();
            item.name = name;
            item.nameToken = TOKEN + token + "_NAME";
            item.pickupToken = TOKEN + token + "_PICKUP";
            item.descriptionToken = TOKEN + token + "_DESC";
            item.loreToken = TOKEN + token + "_LORE";
            KizunaTier.Assign(item);
            item.pickupIconSprite = icon;
            item.pickupModelPrefab = model;
            item.canRemove = true;
            item.hidden = false;
            item.tags = tags;
            // Ties the item to the expansion, so it only appears in runs where that expansion is
            // enabled.
            item.requiredExpansion = KizunaMod.KizunaExpansion.def;
            // A missing icon only logs a warning; the item is still registered with a null sprite.
            if (!icon) Log.Warning("item " + name + ": no icon in the bundle");
            Content.AddItemDef(item);
            return item;
        }

        // ---------------------------------------------------------------- pickup models

        private static Material Flat(string name, Color color, float glow)
        {
            // Each material is a new copy of the base, so the colour and emission set here change
            // neither the base nor the other materials.
            var m = new Material(Materials.hotpoo) { name = name };
            m.SetColor("_Color", color);
            // Emission is set only for a positive glow, so paper, wood and band stay unlit while
            // the energy parts shine.
            if (glow > 0f) Materials.SetEmission(m, glow, color);
            Materials.SetCull(m, false);
            return m;
        }

        private static GameObject Primitive(PrimitiveType type, Transform parent, string name,
            Material material, Vector3 position, Vector3 scale, Vector3 euler)
        {
            var go = GameObject.CreatePrimitive(type);
            // The collider is destroyed immediately rather than at frame end, so it is already
            // gone when the model is cloned into a prefab.
            Object.DestroyImmediate(go.GetComponent<Collider>());
            go.name = name;
            go.transform.SetParent(parent, false);
            go.transform.localPosition = position;
            go.transform.localScale = scale;
            go.transform.localRotation = Quaternion.Euler(euler);
            var r = go.GetComponent<MeshRenderer>();
            r.sharedMaterial = material;
            // Shadows are turned off for every part of the pickup models.
            r.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            return go;
        }

        private static GameObject Pickup(string name, float size, System.Action<Transform> build)
        {
            var holder = new GameObject(name + "Holder");
            // The holder is inactive, so everything built under it stays inactive in the hierarchy
            // while it is assembled and cloned.
            holder.SetActive(false);
            var root = new GameObject(name);
            root.transform.SetParent(holder.transform, false);
            var model = new GameObject("Model");
            model.transform.SetParent(root.transform, false);
            build(model.transform);
            var focus = new GameObject("FocusPoint");
            focus.transform.SetParent(root.transform, false);
            var cam = new GameObject("CameraPosition");
            cam.transform.SetParent(root.transform, false);
            // The camera sits behind the model and a little above it, scaled by size; with size 1
            // it is at (0, 0.35, -2.2), and zoom is limited to 1.2..4.
            cam.transform.localPosition = new Vector3(0f, size * 0.35f, -size * 2.2f);
            var mpp = root.AddComponent<ModelPanelParameters>();
            mpp.focusPointTransform = focus.transform;
            mpp.cameraPositionTransform = cam.transform;
            mpp.modelRotation = Quaternion.identity;
            mpp.minDistance = size * 1.2f;
            mpp.maxDistance = size * 4f;
            // The clone becomes the pickup prefab, and false keeps it from being registered as a
            // networked prefab. The inactive source tree is destroyed afterwards.
            var result = PrefabAPI.InstantiateClone(root, name, false);
            Object.Destroy(holder);
            return result;
        }

        private static GameObject ScrollPickup()
        {
            return Pickup("NarutoSageScrollPickup", 1f, model =>
            {
                var paper = Flat("matSageScrollPaper", new Color(0.95f, 0.88f, 0.72f), 0f);
                var wood = Flat("matSageScrollWood", new Color(0.42f, 0.22f, 0.1f), 0f);
                var band = Flat("matSageScrollBand", new Color(0.75f, 0.2f, 0.12f), 0f);
                var glow = Flat("matSageScrollEnergy", new Color(1f, 0.55f, 0.15f), 2f);
                // parts laid along the parent's X axis
                Primitive(PrimitiveType.Cylinder, model, "Paper", paper, Vector3.zero,
                    new Vector3(0.36f, 0.45f, 0.36f), new Vector3(0f, 0f, 90f));
                // The band is a little wider than the paper (0.38 against 0.36) and much shorter,
                // so it shows as a ring around the middle of the roll.
                Primitive(PrimitiveType.Cylinder, model, "Band", band, Vector3.zero,
                    new Vector3(0.38f, 0.06f, 0.38f), new Vector3(0f, 0f, 90f));
                // Unity's cylinder is 2 units tall, so after the 90° turn the paper at Y scale
                // 0.45 spans x −0.45..0.45, and the end caps at ±0.5 sit just past it.
                foreach (float side in new[] { -1f, 1f })
                    Primitive(PrimitiveType.Cylinder, model, "End", wood, new Vector3(side * 0.5f, 0f, 0f),
                        new Vector3(0.22f, 0.06f, 0.22f), new Vector3(0f, 0f, 90f));
                // The paper's radius is 0.18, so this sphere of diameter 0.12 at height 0.3 floats
                // clear above the roll.
                Primitive(PrimitiveType.Sphere, model, "Energy", glow, new Vector3(0f, 0.3f, 0f),
                    Vector3.one * 0.12f, Vector3.zero);
            });
        }

        private static GameObject CannonPickup()
        {
            return Pickup("NarutoSageCannonPickup", 1f, model =>
            {
                var chakra = Flat("matSageCannonChakra", new Color(1f, 0.28f, 0.1f), 2.5f);
                // Three spheres shrink from 0.5 to 0.24 along the down-left diagonal, all sharing
                // one emissive material.
                Primitive(PrimitiveType.Sphere, model, "Ball", chakra, new Vector3(0.25f, 0.25f, 0f), Vector3.one * 0.5f, Vector3.zero);
                Primitive(PrimitiveType.Sphere, model, "Ball2", chakra, new Vector3(-0.1f, -0.1f, 0f), Vector3.one * 0.34f, Vector3.zero);
                Primitive(PrimitiveType.Sphere, model, "Ball3", chakra, new Vector3(-0.38f, -0.38f, 0f), Vector3.one * 0.24f, Vector3.zero);
            });
        }

        // ---------------------------------------------------------------- language

        private static void AddTokens()
        {
            // s and c rebuild the keys that CreateItem made for SCROLL and CANNON.
            const string s = TOKEN + "SCROLL_", c = TOKEN + "CANNON_";
            Language.Add(s + "NAME", "Mount Myoboku Scroll");
            Language.Add(s + "PICKUP", "Standing still gathers natural energy for your next non-Primary skill. More copies turn it into Sage Mode.");
            // The numbers here are typed by hand and match MyobokuScrollItem: stillNeeded
            // 1s/0.75s, passive 10s, bonus 35%/55%, killEvery 3s, waveEvery 6s, waveDamage 20
            // shown as 2000%, and waveRadius 15m. Editing a constant there leaves this text as it
            // is.
            Language.Add(s + "DESC",
                "Standing still <style=cIsUtility>1s</style> gathers a <style=cIsUtility>charge</style> (up to <style=cIsUtility>3</style>; one more every" +
                " <style=cIsUtility>10s</style> anyway). Your next <style=cIsUtility>Secondary, Utility or Special</style> spends them all: <style=cIsDamage>+35%</style> damage each." +
                "\n<style=cStack>Level II:</style> <style=cIsUtility>0.75s</style> still, <style=cIsDamage>+55%</style> each, and a <style=cIsUtility>kill</style> gathers a charge (once every <style=cIsUtility>3s</style>)." +
                "\n<style=cStack>Level III:</style> <style=cIsUtility>Sage Mode</style>: spending all <style=cIsUtility>3</style> also lets out (once every <style=cIsUtility>6s</style>) a wave of <style=cIsDamage>2000%</style> in <style=cIsDamage>15m</style> and cuts that skill's <style=cIsUtility>cooldown by half</style>.");
            Language.Add(s + "LORE", "The toads of Mount Myoboku teach one thing before all others: to sit still. The energy of the world flows into whoever stops fighting it, and comes out again as the Sage" +
                " Arts. This scroll was signed in blood by two of their summoners; the third left it at the Valley of the End.");
            Language.Add(c + "NAME", "Six-Tails' Chakra Cannon");
            Language.Add(c + "PICKUP", "Your Secondary skill also fires blasts of chakra. More copies: more of them, and a Tailed Beast Ball.");
            // These cannon figures are plain text and are not read from any constant in this file.
            Language.Add(c + "DESC",
                "Every <style=cIsUtility>4s</style>, activating your <style=cIsUtility>Secondary skill</style> also fires <style=cIsDamage>3</style> blasts of chakra, each dealing <style=cIsDamage>550%</style> base damage." +
                "\n<style=cStack>Level II:</style> <style=cIsDamage>5</style> blasts." +
                "\n<style=cStack>Level III:</style> Every second use also fires a <style=cIsUtility>Tailed Beast Ball</style> of <style=cIsDamage>5500%</style>.");
            Language.Add(c + "LORE", "When the six tails of the fox's chakra cover him, the boy is gone and only the beast is left: it doesn't speak, it doesn't plan, it opens its jaws and the chakra pours out in blasts that crater the rock. Something of that hunger stayed in this.");
            // ---- Spanish (Latin America and Spain)
            foreach (string langID in new[] { "es-419", "es-ES" })
            {
                // The Spanish strings are added once per locale id, so Latin American and Spain
                // Spanish share the same text. They repeat the same hand-typed numbers as the
                // English.
                Language.Add(s + "NAME", "Pergamino del monte Myoboku", langID);
                Language.Add(s + "PICKUP", "Quedarte quieto reúne energía natural para tu siguiente habilidad que no sea la principal. Más copias la vuelven Modo Sabio.", langID);
                Language.Add(s + "DESC",
                    "Estar quieto <style=cIsUtility>1 s</style> reúne una <style=cIsUtility>carga</style> (hasta <style=cIsUtility>3</style>; una más cada <style=cIsUtility>10 s</style> de todos modos). Tu siguiente habilidad <style=cIsUtility>secundaria, de utilidad o especial</style> las gasta todas: <style=cIsDamage>+35 %</style> de daño cada una." +
                    "\n<style=cStack>Nivel II:</style> <style=cIsUtility>0,75 s</style> quieto, <style=cIsDamage>+55 %</style> cada una, y una <style=cIsUtility>muerte</style> reúne una carga (una cada <style=cIsUtility>3 s</style>)." +
                    "\n<style=cStack>Nivel III:</style> <style=cIsUtility>Modo Sabio</style>: gastar las <style=cIsUtility>3</style> suelta además (una vez cada <style=cIsUtility>6 s</style>) una onda de <style=cIsDamage>2000 %</style> en <style=cIsDamage>15 m</style> y reduce a la <style=cIsUtility>mitad el enfriamiento</style> de esa habilidad.", langID);
                Language.Add(s + "LORE", "Los sapos del monte Myoboku enseñan una cosa antes que ninguna: a quedarse quieto. La energía del mundo entra en quien deja de pelear contra ella, y sale otra vez como las Artes Sabias. Este pergamino lo firmaron con sangre dos de sus invocadores; el tercero lo dejó en el Valle del Fin.", langID);
                Language.Add(c + "NAME", "Cañón de chakra del Seis Colas", langID);
                Language.Add(c + "PICKUP", "Tu habilidad secundaria también dispara bolas de chakra. Más copias: más bolas, y una Bijūdama.", langID);
                Language.Add(c + "DESC",
                    "Cada <style=cIsUtility>4 s</style>, activar tu <style=cIsUtility>habilidad secundaria</style> dispara además <style=cIsDamage>3</style> bolas de chakra de <style=cIsDamage>550 %</style> de daño base cada una." +
                    "\n<style=cStack>Nivel II:</style> <style=cIsDamage>5</style> bolas." +
                    "\n<style=cStack>Nivel III:</style> Cada segundo uso lanza además una <style=cIsUtility>Bijūdama</style> de <style=cIsDamage>5500 %</style>.", langID);
                Language.Add(c + "LORE", "Cuando las seis colas del chakra del zorro le cubren, el chico desaparece y solo queda la bestia: no habla, no piensa, abre las fauces y el chakra sale en bolas que agujerean la roca. Algo de esa hambre se quedó en esto.", langID);
            }
        }
    }
}
