// Part of the stand-in for RhinoCommon.dll (File3dm.Read): hands the reading of a .3dm file on to the rhino3dm npm package.
// Usage: node read3dm.js <path.3dm>  -> one JSON object on stdout, exit 0; on error a message on stderr, exit 1.
// Output: {"definitions":[{id,name,description,objects:[OBJ]}],"objects":[OBJ]} (top level = objects that are not
// block-definition members). OBJ = {id,type,name,layer[,parentIdefId,xform][,points][,closed][,text]}.
'use strict';
const fs = require('fs');
const rhino3dm = require('rhino3dm');

const CURVE_SAMPLES = 16;

function fail(message) {
  process.stderr.write('read3dm: ' + message + '\n');
  process.exitCode = 1;
}

function typeName(rh, geometry) {
  const t = rh.ObjectType;
  const names = new Map([
    [t.Point, 'Point'], [t.Curve, 'Curve'], [t.Mesh, 'Mesh'], [t.Brep, 'Brep'], [t.Extrusion, 'Brep'],
    [t.Surface, 'Brep'], [t.InstanceReference, 'InstanceReference'], [t.TextDot, 'TextDot'],
    [t.Annotation, 'Annotation'], [t.Hatch, 'Hatch'],
  ]);
  return names.get(geometry.objectType) || 'Other';
}

function boxCorners(geometry) {
  const box = geometry.getBoundingBox(true);
  if (!box || !box.isValid) return undefined;
  const [a, b] = [box.min, box.max];
  const corners = [];
  for (const z of [a[2], b[2]]) for (const [x, y] of [[a[0], a[1]], [b[0], a[1]], [b[0], b[1]], [a[0], b[1]]]) corners.push([x, y, z]);
  return corners;
}

function curvePoints(rh, curve) {
  if (curve instanceof rh.LineCurve) return [curve.pointAtStart, curve.pointAtEnd];
  let polyline = curve.tryGetPolyline(); // a Polyline or null here (the .d.ts says [ok, Polyline])
  if (Array.isArray(polyline)) polyline = polyline[0] ? polyline[1] : null;
  if (polyline) {
    const points = [];
    for (let i = 0; i < polyline.count; i++) points.push(polyline.get(i));
    return points;
  }
  const [t0, t1] = curve.domain;
  const points = [];
  for (let i = 0; i <= CURVE_SAMPLES; i++) points.push(curve.pointAt(t0 + ((t1 - t0) * i) / CURVE_SAMPLES));
  return points;
}

function xformRows(xform) {
  const m = [];
  for (let r = 0; r < 4; r++) for (let c = 0; c < 4; c++) m.push(xform['m' + r + c]);
  return m;
}

function describe(rh, fileObject) {
  const attributes = fileObject.attributes();
  const geometry = fileObject.geometry();
  const type = typeName(rh, geometry);
  const obj = { id: attributes.id, type, name: attributes.name || '', layer: attributes.layerIndex };
  if (type === 'Point') obj.points = [geometry.location];
  else if (type === 'Curve') {
    obj.points = curvePoints(rh, geometry);
    obj.closed = !!geometry.isClosed;
  } else if (type === 'Mesh') {
    const vertices = geometry.vertices();
    obj.points = [];
    for (let i = 0; i < vertices.count; i++) obj.points.push(vertices.get(i));
  } else if (type === 'InstanceReference') {
    obj.parentIdefId = geometry.parentIdefId;
    obj.xform = xformRows(geometry.xform);
  } else if (type === 'TextDot') {
    obj.points = [geometry.point];
    obj.text = geometry.text;
  } else {
    if (type === 'Annotation') obj.text = geometry.plainText;
    try { obj.points = boxCorners(geometry); } catch (e) { /* no bounding box: leave points out */ }
  }
  return obj;
}

async function main(file) {
  if (!file) return fail('usage: node read3dm.js <path.3dm>');
  let bytes;
  try { bytes = fs.readFileSync(file); } catch (e) { return fail('cannot read ' + file + ': ' + e.message); }
  const rh = await rhino3dm();
  const model = rh.File3dm.fromByteArray(new Uint8Array(bytes));
  if (!model) return fail('not a readable .3dm file: ' + file);

  const byId = new Map();
  const table = model.objects();
  for (let i = 0; i < table.count; i++) {
    const fileObject = table.get(i);
    byId.set(fileObject.attributes().id, fileObject);
  }
  const memberIds = new Set();
  const definitions = [];
  const idefs = model.instanceDefinitions();
  for (let i = 0; i < idefs.count; i++) {
    const idef = idefs.get(i);
    const ids = Array.from(idef.getObjectIds() || []);
    ids.forEach((id) => memberIds.add(id));
    const objects = ids.filter((id) => byId.has(id)).map((id) => describe(rh, byId.get(id)));
    definitions.push({ id: idef.id, name: idef.name || '', description: idef.description || '', objects });
  }
  const objects = [];
  for (const [id, fileObject] of byId) {
    if (memberIds.has(id) || fileObject.attributes().isInstanceDefinitionObject) continue;
    objects.push(describe(rh, fileObject));
  }
  process.stdout.write(JSON.stringify({ definitions, objects }) + '\n');
}

main(process.argv[2]).catch((e) => fail((e && e.message) || String(e)));
