using System;

// A map from assets to the resources they need, scanned and fixed by the editor
public interface IScannableResourceMap
{
}

[Flags]
public enum EResourceMapFixType
{
    None = 0,
    MissingReferenceKeyAsset = 1,
    MissingResources = 2,
    FixMissingRefeferenceKey = 4,
    UpdateContent = 8,
    FixKey = 16,
    UpdateValues = 32
}
