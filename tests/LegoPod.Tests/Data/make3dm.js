// Makes the test data blocks.3dm with rhino3dm: block definitions Chair, Table, Unused; 3 Chair + 1 Table instances; 1 point.
// Usage: node make3dm.js [out.3dm]   (needs `npm install` in stubs/RhinoCommon/rhino3dm first)
const fs = require('fs');
const path = require('path');
const rhino3dm = require('../../../stubs/RhinoCommon/rhino3dm/node_modules/rhino3dm');

rhino3dm().then((rh) => {
  const doc = new rh.File3dm();
  const layer = new rh.Layer();
  layer.name = 'Default';
  doc.layers().add(layer);
  const furniture = new rh.Layer();
  furniture.name = 'Furniture';
  doc.layers().add(furniture);

  const attrs = (name, layerIndex = 0) => {
    const a = new rh.ObjectAttributes();
    a.name = name;
    a.layerIndex = layerIndex;
    return a;
  };
  const idefs = doc.instanceDefinitions();
  const define = (name, description, geometry) => {
    const index = idefs.add(name, description, '', '', [0, 0, 0], geometry.map((g) => g[0]), geometry.map((g) => attrs(g[1])));
    if (index < 0) throw new Error('could not add definition ' + name);
    return idefs.get(index).id;
  };

  const chair = define('Chair', 'A chair of two lines', [
    [new rh.LineCurve([0, 0, 0], [1, 0, 0]), 'seat'],
    [new rh.LineCurve([0, 0, 0], [0, 0, 1]), 'back'],
  ]);
  const table = define('Table', 'A table: a point and a closed square', [
    [new rh.Point([1, 1, 0]), 'centre'],
    [new rh.PolylineCurve([[0, 0, 0], [2, 0, 0], [2, 2, 0], [0, 2, 0], [0, 0, 0]]), 'top'],
  ]);
  define('Unused', 'Defined but never placed', [[new rh.Point([5, 5, 5]), 'lonely']]);

  const place = (idefId, xform, name) =>
    doc.objects().addInstanceObject(new rh.InstanceReference(idefId, xform), attrs(name, 1));
  place(chair, rh.Transform.translationXYZ(10, 0, 0), 'chair 1');
  place(chair, rh.Transform.translationXYZ(10, 5, 0), 'chair 2');
  place(chair, rh.Transform.multiply(rh.Transform.translationXYZ(0, 10, 0),
    rh.Transform.rotation(Math.PI / 2, [0, 0, 1], [0, 0, 0])), 'chair 3'); // 90 degrees about Z, then moved
  place(table, rh.Transform.scale([0, 0, 0], 2), 'table');
  doc.objects().addPoint([3, 4, 0], attrs('origin marker'));

  const out = process.argv[2] || path.join(__dirname, 'blocks.3dm');
  fs.writeFileSync(out, doc.toByteArray());
  console.log('wrote ' + out);
});
