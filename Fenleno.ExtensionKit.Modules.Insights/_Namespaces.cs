// Namespaces that files of this part import but that hold no type.
